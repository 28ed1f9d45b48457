/*
 * Describes one node of the simulated address space as read from XML: a name, a list of Variable
 * elements and a list of nested Node elements. It also carries server-side ids and names that the
 * serializer skips. Helpers count the variables in a subtree and make a clone whose lists can be
 * edited separately. Other helpers build a default area holding one motor and one controller with
 * preset variables.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnifiedAutomation.UaBase;

namespace OPCUASimulator.Classes.XmlParser
{
    public class Node
    {
        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs to create instances.
        /// </summary>
        public Node()
        {   
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Each Variable and Node child element is read straight into these lists, with no wrapper
        /// element around them.
        /// </summary>
        [XmlElement("Variable")]
        public List<Variable> Variables { get; set; }
        [XmlElement("Node")]
        public List<Node> Nodes { get; set; }

        [XmlIgnore]
        public bool HaveChildNodes
        {
            get
            {
                return Nodes != null && Nodes.Count > 0;
            }
        }
        
        [XmlIgnore]
        public bool HaveVariables
        {
            get
            {
                return Variables != null && Variables.Count > 0;
            }
        }

        [XmlIgnore]
        public NodeId ParentNodeId { get; set; }
        [XmlIgnore]
        public NodeId NodeId { get; set; }
        [XmlIgnore]
        public NodeId ReferenceTypeId { get { return ReferenceTypeIds.HasComponent; } }
        /// <summary>
        /// Returns the parent's id, or the Objects folder when no parent id is set, as for a
        /// top-level node.
        /// </summary>
        [XmlIgnore]
        public NodeId DataTypeId { get { if (ParentNodeId == null) { return ObjectIds.ObjectsFolder; } else { return ParentNodeId; } } }
        [XmlIgnore]
        public ushort InstanceNamespaceIndex { get; set; }
        [XmlIgnore]
        public string FullName { get; set; }


        /// <summary>
        /// Counts the node's own variables, none when it has no Variables list, and those of all
        /// its child nodes.
        /// </summary>
        public int GetNumberOfVariablesInBranch()
        {
            int count = Variables == null ? 0 : Variables.Count;
            if (Nodes == null || Nodes.Count < 1) 
            { 
                return count; 
            }
            foreach (Node node in Nodes)
            {
                count += node.GetNumberOfVariablesInBranch();
            }
            return count;
        }

        /// <summary>
        /// Clones the child nodes and copies the Variables list, sharing the Variable items it
        /// holds, so a dialog can change the clone's lists without touching this node; a missing
        /// list stays null.
        /// </summary>
        public Node Clone()
        {
            return new Node { Nodes = Nodes?.ConvertAll(node => node.Clone()), ParentNodeId = this.ParentNodeId, NodeId = this.NodeId, InstanceNamespaceIndex = this.InstanceNamespaceIndex, FullName = this.FullName, Name = this.Name, Variables = Variables == null ? null : new List<Variable>(Variables) };
        }

        public static Node CreateDefaultAreaNode(int seed)
        {            
            // The seed names only the area; its children are always named Motor1 and Controller1.
            Node areaNode = new Node { Name = $"Area{seed}", Nodes = new List<Node>() };
 
            areaNode.Nodes.Add(CreateDefaultMotorNode(1));

            areaNode.Nodes.Add(CreateDefaultControllerNode(1));


            return areaNode;
        }

        public static Node CreateDefaultMotorNode(int seed)
        {
            // Each call builds fresh Variable objects, so default nodes never share variables.
            return new Node { Name = $"Motor{seed}", Variables = Variable.CreateDefaultVariablesForMotor() };
        }

        public static Node CreateDefaultControllerNode(int seed)
        {
            return new Node { Name = $"Controller{seed}", Variables = Variable.CreateDefaultVariablesForController() };
        }
    }
}

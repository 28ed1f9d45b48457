/*
 * Reads and writes the simulator's XML configuration, rooted at OPCServerConfiguration, through
 * XmlSerializer, and remembers the path so that saving overwrites the same file. After loading,
 * each folder and variable gets a FullName built by joining ancestor names with
 * MainWindow.OPCUA_SEPARATOR. ConnectionInfo uses these FullNames as requested node ids, so they
 * must be set before nodes are created.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Linq;

namespace OPCUASimulator.Classes.XmlParser
{
    [XmlRoot("OPCServerConfiguration")]
    public class Simulator
    {
        [XmlElement("SimulatorControl")]
        public SimulatorControl SimulatorControl { get; set; }
         
        [XmlElement("DataStructure")]
        public DataStructure DataStructure { get; set; }

        /// <summary>
        /// This property is not serialized and is set only by the loader, so a Simulator built any
        /// other way has no path, and saving it returns false with an error.
        /// </summary>
        [XmlIgnore]
        public String ConfigurationFile { get; set; }


        /// <summary>
        /// Returns null on any failure, such as a missing file or malformed XML, after writing the
        /// message to the console. On success the FullNames are already filled in.
        /// </summary>
        public static Simulator CreateSimulatorClassFromConfigurationFile(String xmlFile)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Simulator));
                Simulator simulator = null;
                using (StreamReader reader = new StreamReader(xmlFile))
                {
                    simulator = (Simulator)xmlSerializer.Deserialize(reader);
                }

                simulator.ConfigurationFile = xmlFile;
                SetFullNameProperties(simulator);
                return simulator;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to Parse XML File :: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Records the window state in SimulatorControl first, so it is written along with the
        /// rest.
        /// </summary>
        public bool SaveXmlConfigurationFile(bool isMinimized, out String error)
        {
            SimulatorControl.Minimized = isMinimized;
            return SaveXmlConfigurationFile(out error);
        }

        /// <summary>
        /// Serializes the whole object back over ConfigurationFile. On success error stays null
        /// rather than empty, and on failure it holds the exception message.
        /// </summary>
        public bool SaveXmlConfigurationFile(out String error)
        {
            error = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Simulator));

               
                using (TextWriter textWriter = new StreamWriter(ConfigurationFile))
                {
                    xmlSerializer.Serialize(textWriter, this);
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        public int GetTotalNumberOfVariablesInServer()
        {
            // If we do not have any data nodes yet, return 0
            if (DataStructure == null || DataStructure.Nodes == null || DataStructure.Nodes.Count < 1)
            {
                return 0;
            }
            int foundAttributes = 0;

            // Add up the variables of every branch in DataStructure
            foreach (var folderNode in DataStructure.Nodes)
            {
                foundAttributes += folderNode.GetNumberOfVariablesInBranch();
            }
            return foundAttributes;
        }

        /// <summary>
        /// Top-level folders take their own Name as FullName and seed the recursion; without a
        /// DataStructure or any nodes, nothing changes.
        /// </summary>
        private static void SetFullNameProperties(Simulator simulator)
        {
            if (simulator == null)
            {
                return;
            }

            if (simulator.DataStructure == null || simulator.DataStructure.Nodes == null || simulator.DataStructure.Nodes.Count < 1)
            {
                return;
            }

            foreach (var folderNode in simulator.DataStructure.Nodes)
            {
                var fullName = folderNode.Name;
                folderNode.FullName = fullName;
                SetFullNamePropertyToInnerNode(folderNode, fullName);
            }

        }

        /// <summary>
        /// Works depth-first: a child folder's FullName is the parent's FullName, the separator and
        /// its Name, and variables are named the same way. For Plant containing folder Line1 with
        /// variable Temp, Line1 becomes Plant+separator+Line1 and Temp becomes
        /// Plant+separator+Line1+separator+Temp.
        /// </summary>
        private static void SetFullNamePropertyToInnerNode(Node node, string fullName)
        {
            if (node == null)
            {
                return;
            }
            if (node.HaveChildNodes)
            {
                foreach (var childNode in node.Nodes)
                {
                    var innerFullName = fullName + MainWindow.OPCUA_SEPARATOR + childNode.Name;
                    childNode.FullName = innerFullName;
                    SetFullNamePropertyToInnerNode(childNode, innerFullName);
                }
            }

            if (node.HaveVariables)
            {
                foreach (var variable in node.Variables)
                {
                    variable.FullName = fullName + MainWindow.OPCUA_SEPARATOR + variable.Name;
                }
            }
        }
    }
}

/*
 * Holds the configuration's top-level folders, with each repeated Node element becoming one entry
 * in Nodes.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace OPCUASimulator.Classes.XmlParser
{
    public class DataStructure
    {
        [XmlElement("Node")]
        public List<Node> Nodes { get; set; }
    }
}

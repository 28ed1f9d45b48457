/*
 * Maps the SimulatorControl section of the configuration: server port, auto-start and minimized
 * flags, certificate auto-trust, and a SecuritySettings element with one flag per security policy.
 * ConnectionInfo copies AutoTrustClientCertificates when it is constructed and when
 * SetSimulatorControl is called.
 */
using System.Xml;
using System.Xml.Serialization;

namespace OPCUASimulator.Classes.XmlParser
{
    public class SimulatorControl
    {
        [XmlElement("ServerPort")]
        public int ServerPort { get; set; }

        [XmlElement("AutoStart")]
        public bool AutoStart { get; set; }

        [XmlElement("Minimized")]
        public bool Minimized { get; set; }

        [XmlElement("AutoTrustClientCertificates")]
        public bool AutoTrustClientCertificates { get; set; }


        [XmlElement("SecuritySettings")]
        public SecuritySettings SecuritySettings { get; set; }
    }

    public class SecuritySettings
    {

        [XmlElement("None")]
        public bool None { get; set; }

        [XmlElement("Basic256")]
        public bool Basic256 { get; set; }

        [XmlElement("Basic128Rsa15")]
        public bool Basic128Rsa15 { get; set; }

        [XmlElement("Basic256Sha256")]
        public bool Basic256Sha256 { get; set; }

    }
}

// Stand-in for the configuration schema of the Unified Automation OPC UA SDK, which no registry
// serves: the application's configuration as plain data, with only the settings the project sets.
// Nothing here is read from or written to a file.
using System.Collections.Generic;

namespace UnifiedAutomation.UaSchema
{
    public enum ApplicationType
    {
        /// <summary>
        /// Only Server is defined in this stub; the OPC UA ApplicationType also has Client,
        /// ClientAndServer and DiscoveryServer, numbered 1 to 3.
        /// </summary>
        Server = 0
    }

    public enum TraceLevel
    {
        ProgramFlow
    }

    public class ConfigurationInMemory
    {
        public string ApplicationName { get; set; }
        public string ProductName { get; set; }
        public string ApplicationUri { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public ListOfBaseAddresses BaseAddresses { get; set; }
        public ListOfSecurityProfiles SecurityProfiles { get; set; }
        public ServerSettings ServerSettings { get; set; }
        public TraceSettings TraceSettings { get; set; }
        public CertificateIdentifier ApplicationCertificate { get; private set; }

        public void SetSecurity(string storePath, string subjectName)
        {
            ApplicationCertificate = new CertificateIdentifier { StorePath = storePath, SubjectName = subjectName };
        }
    }

    public class CertificateIdentifier
    {
        public string StorePath { get; set; }
        public string SubjectName { get; set; }
    }

    public class ListOfBaseAddresses : List<string>
    {
    }

    public class ListOfSecurityProfiles : List<SecurityProfile>
    {
    }

    public class SecurityProfile
    {
        public string ProfileUri { get; set; }
        public bool Enabled { get; set; }
    }

    public class EndpointSettings
    {
        public EndpointConfiguration[] Endpoint { get; set; }
    }

    public class EndpointConfiguration
    {
        public string EndpointUrl { get; set; }
        public bool EnableSignOnly { get; set; }
        public bool DisableSignAndEncrypt { get; set; }
        public bool DisableNoSecurity { get; set; }
    }

    public class ServerSettings
    {
        public bool AllowDepreciatedPolicies { get; set; }
    }

    public class TraceSettings
    {
        public bool MasterTraceEnabled { get; set; }
        public TraceLevel DefaultTraceLevel { get; set; }
        public int MaxLogFileBackups { get; set; }
        public string TraceFile { get; set; }
        public ModuleTraceSettings[] ModuleSettings { get; set; }
    }

    public class ModuleTraceSettings
    {
        public string ModuleName { get; set; }
    }
}

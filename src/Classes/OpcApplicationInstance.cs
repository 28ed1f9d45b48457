/*
 * Builds the in-memory default configuration for an OPC UA server application in an override of
 * LoadDefaultConfiguration. Names, URI and certificate subject come from the entry assembly's
 * title and product attributes plus the host name. Fixed placeholders replace them when the
 * resulting URI is not well formed. The endpoint port and the enabled security profiles are read
 * from the held SimulatorControl, so that control must be set before this configuration is built.
 * The result goes to SetApplicationSettings and, when stack info tracing is on, is echoed to the
 * trace.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using OPCUASimulator.Classes.XmlParser;
using UnifiedAutomation.UaBase;
using UnifiedAutomation.UaSchema;

namespace OPCUASimulator.Classes
{
    /// <summary>
    /// Represents this application.
    /// </summary>
    class OpcApplicationInstance : ApplicationInstanceBase
    {

        /// <summary>
        /// Supplies the ServerPort and SecuritySettings read while building the default
        /// configuration.
        /// </summary>
        SimulatorControl simulatorControl;
        /// <summary>
        /// Initializes the instance .
        /// </summary>
        public OpcApplicationInstance(SimulatorControl simulatorControl)
        {
            this.simulatorControl = simulatorControl;
            SecurityProvider = new BouncyCastleSecurityProvider();
        }
        /// <summary>
        /// Only configuration built after the swap sees the new port and security settings.
        /// </summary>
        public void SetSimulatorControl(SimulatorControl simulatorControl) => this.simulatorControl = simulatorControl;
        /// <summary>
        /// Create a default configuration of the OPC UA application. 
        /// </summary>
        protected override void LoadDefaultConfiguration(bool isServer)
        {
            // create some default values.
            var machineName = Dns.GetHostName();
            // The name always ends in "@localhost"; e.g. an entry assembly titled "My Sim" gives
            // "MySim@localhost".
            var applicationName = GetDefaultApplicationName();

            var companyName = GetDefaultOrganisationName();
            // Falls back to the application name, suffix included, when no product attribute is
            // found.
            var productName = GetDefaultProductName();

            // E.g. host "host1", organisation "Org" and application "MySim@localhost" give
            // "urn:host1:Org:MySim@localhost".
            var applicationUri = $"urn:{machineName}:{companyName}:{applicationName}";
            // If any part holds a character Uri rejects, such as a space, all three names are
            // replaced together so the URI, store path and subject use the same values.
            if (!Uri.IsWellFormedUriString(applicationUri, UriKind.Absolute))
            {
                applicationName = "YourApplicationName";
                companyName = "YourCompanyName";
                productName = "YourProductName";
                applicationUri = $"urn:{machineName}:{companyName}:{applicationName}";
            }


            // ApplicationType is fixed to Server whatever isServer says.
            var config = new ConfigurationInMemory
            {
                ApplicationName = applicationName,
                ProductName = productName,
                ApplicationUri = applicationUri,
                ApplicationType = ApplicationType.Server
            };

            // the storePath defines where the OPC UA stack stores all certificates the application knows about.
            var storePath = PlatformUtils.CombinePath(
                PlatformUtils.IsWindows() ? "%CommonApplicationData%" : "%LocalApplicationData%",
                companyName,
                "pkiserver");

            // the subjectName defines what the subject of the certificate.
            var subjectName = $"CN={applicationName}/O={companyName}/DC={machineName}";

            // set the certificate store.
            config.SetSecurity(storePath, subjectName);

            // create some default endpoint. 
            var baseEndpointUrl = $"opc.tcp://{machineName}:{simulatorControl.ServerPort}";

            config.BaseAddresses = new ListOfBaseAddresses
            {
                baseEndpointUrl
            };

            // create the endpoint configuration.
            var endpoints = new EndpointSettings {
                Endpoint = new EndpointConfiguration[1]
            };
            // One endpoint carries every enabled security profile and allows both sign-only and
            // sign-and-encrypt messages.
            endpoints.Endpoint[0] = new EndpointConfiguration();
            endpoints.Endpoint[0].EndpointUrl = baseEndpointUrl;
            endpoints.Endpoint[0].EnableSignOnly = true;
            endpoints.Endpoint[0].DisableSignAndEncrypt = false;
            
            // No-security connections are accepted only when the None profile is enabled, keeping
            // the endpoint in step with the profile list.
            endpoints.Endpoint[0].DisableNoSecurity = !simulatorControl.SecuritySettings.None;

            config.SecurityProfiles = new ListOfSecurityProfiles {
                new SecurityProfile {
                    // Each of the four policies follows its SecuritySettings flag; disabled ones
                    // stay listed with Enabled false.
                    ProfileUri = "http://opcfoundation.org/UA/SecurityPolicy#None",
                    Enabled = simulatorControl.SecuritySettings.None
                },
                new SecurityProfile {
                    ProfileUri = "http://opcfoundation.org/UA/SecurityPolicy#Basic256",
                    Enabled = simulatorControl.SecuritySettings.Basic256
                },
                new SecurityProfile {
                    ProfileUri = "http://opcfoundation.org/UA/SecurityPolicy#Basic128Rsa15",
                    Enabled = simulatorControl.SecuritySettings.Basic128Rsa15
                },
                new SecurityProfile {
                    ProfileUri = "http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256",
                    Enabled = simulatorControl.SecuritySettings.Basic256Sha256
                }
            };


            config.ServerSettings = new ServerSettings();
            // Basic256 and Basic128Rsa15 are policies the OPC UA specification marks deprecated;
            // this flag is set so they can be offered when enabled.
            config.ServerSettings.AllowDepreciatedPolicies = true;

            // show how to change default trace settings
            var traceSettings = new TraceSettings()
            {
                MasterTraceEnabled = true,
                DefaultTraceLevel = TraceLevel.ProgramFlow,
                MaxLogFileBackups = 5,
                TraceFile = PlatformUtils.CombinePath(
                    PlatformUtils.IsWindows() ? "%CommonApplicationData%" : "%LocalApplicationData%", "unifiedautomation",
                    "logs", FilePathUtils.MakeValidFileName(config.ApplicationName) + ".log.txt"),
                ModuleSettings = new[]
                {
          new ModuleTraceSettings()
          {
            ModuleName = "UnifiedAutomation.Stack",
          }
        }
            };

            config.TraceSettings = traceSettings;

            // set the default configuration.
            SetApplicationSettings(config);

            // log the default configuration (if tracing is turned on).
            if (TraceStackModuleInfo.IncludeInfo)
            {
                // Runs only when info-level stack tracing is on and does not change the
                // configuration.
                TraceStackModuleInfo.Info(
                    "The application is set by default configuration. Do not use this in productive environments.");
                TraceStackModuleInfo.Info("Default Configuration {");
                TraceStackModuleInfo.Info("   Default ApplicationName/CompanyName/ProductName = {0}/{1}/{2}",
                    config.ApplicationName, companyName, config.ProductName);
                TraceStackModuleInfo.Info("   Default ApplicationUri = {0}", config.ApplicationUri);
                TraceStackModuleInfo.Info("   Default ApplicationType = {0}", config.ApplicationType);
                // SubjectName and StorePath were filled in by the SetSecurity call above.
                TraceStackModuleInfo.Info("   Default CertificateSubjectName = {0}",
                    config.ApplicationCertificate.SubjectName);
                TraceStackModuleInfo.Info("   Default CertificateStorePath = {0}",
                    config.ApplicationCertificate.StorePath);
                
                // isServer only gates this log line; the configuration is the same either way.
                if (isServer)
                    TraceStackModuleInfo.Info("   Default BaseAddresses = {0}", config.BaseAddresses[0]);

                TraceStackModuleInfo.Info("}");
            }
        }

        /// <summary>
        /// Returns the default name for the application.
        /// </summary>
        private string GetDefaultApplicationName()
        {
            string productName = null;
            Assembly staticAssembly = PlatformUtils.GetEntryAssembly();
            if (staticAssembly != null)
            {
                // The first AssemblyTitleAttribute found wins.
                foreach (object attribute in PlatformUtils.GetCustomAttributes(staticAssembly, true))
                {
                    if (attribute is AssemblyTitleAttribute titleAttribute)
                    {
                        // Removes the " ([FRAMEWORK])" marker, then every space, e.g. "My Sim
                        // ([FRAMEWORK])" becomes "MySim".
                        productName = titleAttribute.Title.Replace(" ([FRAMEWORK])", "");
                        productName = productName.Replace(" ", "");
                        break;
                    }
                }
            }

            // No entry assembly, no title attribute or an empty title all lead to the placeholder.
            if (string.IsNullOrEmpty(productName))
            {
                productName = "InsertApplicationName";
            }

            // The suffix is added to the placeholder too.
            return productName + "@localhost";
        }

        /// <summary>
        /// Returns the default product name for the application.
        /// </summary>
        private string GetDefaultProductName()
        {
            string productName = null;
            Assembly staticAssembly = PlatformUtils.GetEntryAssembly();
            if (staticAssembly != null)
            {
                foreach (object attribute in PlatformUtils.GetCustomAttributes(staticAssembly, true))
                {
                    if (attribute is AssemblyProductAttribute productAttribute)
                    {
                        // Unlike the title, the product text is kept as is, spaces included.
                        productName = productAttribute.Product;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(productName))
            {
                // The fallback carries the "@localhost" suffix.
                productName = GetDefaultApplicationName();
            }

            return productName;
        }
    }
}

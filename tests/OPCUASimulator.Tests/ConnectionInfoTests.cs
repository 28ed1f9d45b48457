/*
 * Tests how ConnectionInfo and OpcApplicationInstance turn a SimulatorControl into a server URL,
 * enabled security profiles and node settings, and that starting the server is refused. A shared
 * helper builds the control, and each test overrides only the settings it needs.
 */
using System.Linq;
using System.Net;
using OPCUASimulator.Classes;
using OPCUASimulator.Classes.XmlParser;
using UnifiedAutomation.UaBase;
using Xunit;

namespace OPCUASimulator.Tests
{
    public class ConnectionInfoTests
    {
        /// <summary>
        /// Defaults to port 4840 with None on and Basic256Sha256 off; the named arguments let a
        /// test change just one of them.
        /// </summary>
        private static SimulatorControl Control(int port = 4840, bool none = true, bool basic256Sha256 = false)
        {
            return new SimulatorControl { ServerPort = port, SecuritySettings = new SecuritySettings { None = none, Basic256Sha256 = basic256Sha256 } };
        }

        [Fact]
        public void UrlFollowsThePortPushedBeforeStart()
        {
            var control = Control();
            var connection = new ConnectionInfo(null, control);
            Assert.Equal($"opc.tcp://{Dns.GetHostName()}:4840", connection.GetOPCServerUrl());

            // The new port is pushed through SetSimulatorControl before the URL is read again, so
            // the URL must follow the control that was last pushed.
            control.ServerPort = 4841;
            connection.SetSimulatorControl(control);

            Assert.Equal($"opc.tcp://{Dns.GetHostName()}:4841", connection.GetOPCServerUrl());
        }

        [Fact]
        public void LoadedConfigurationEnablesTheChosenSecurityProfiles()
        {
            var application = new OpcApplicationInstance(Control());
            // The constructor gets a control that enables None, and the later control enables only
            // Basic256Sha256, so the assertion shows which control LoadConfiguration uses.
            application.SetSimulatorControl(Control(none: false, basic256Sha256: true));

            application.LoadConfiguration(true, true);

            // Only the profile URI of each enabled profile is compared, so exactly one profile may
            // be enabled.
            var enabled = application.ApplicationSettings.SecurityProfiles.Where(x => x.Enabled).Select(x => x.ProfileUri);
            Assert.Equal(new[] { "http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256" }, enabled);
        }

        [Fact]
        public void StartIsRefusedForWantOfALicence()
        {
            var connection = new ConnectionInfo(null, Control());

            // The refusal must come with an error naming the licence, and IsRunning must stay
            // false afterwards.
            Assert.False(connection.StartServer(out var error));

            Assert.Contains("licence", error);
            Assert.False(connection.IsRunning);
        }

        [Fact]
        public void FoldersAndVariablesAreRequestedUnderTheirFullNames()
        {
            // Name and FullName differ, so the assertions show that the node ids are built from
            // FullName in namespace 2, not from the short Name.
            var node = new Node { Name = "Motor1", FullName = "Area1.Motor1", InstanceNamespaceIndex = 2, ParentNodeId = ObjectIds.ObjectsFolder };
            var variable = new Variable { Name = "Temperature", FullName = "Area1.Motor1.Temperature", Type = "Integer", InstanceNamespaceIndex = 2 };

            var objectSettings = ConnectionInfo.NewObjectSettings(node);
            var variableSettings = ConnectionInfo.NewVariableSettings(variable);

            Assert.Equal("ns=2;s=Area1.Motor1", objectSettings.RequestedNodeId.ToString());
            Assert.Equal(ObjectTypeIds.FolderType, objectSettings.TypeDefinitionId);
            Assert.Equal("ns=2;s=Area1.Motor1.Temperature", variableSettings.RequestedNodeId.ToString());
            Assert.Equal(VariableTypeIds.DataItemType, variableSettings.TypeDefinitionId);
            // The variable type name Integer must map to the Int32 data type.
            Assert.Equal(DataTypeIds.Int32, variableSettings.DataType);
        }
    }
}

/*
 * Tests the Simulator's XML configuration: settings saved to a temporary file and loaded back,
 * null on a missing or malformed file, variables added up over the top nodes, and the
 * configuration file shipped beside the test binaries. Each test instance gets its own temporary
 * file, and Dispose deletes it after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using OPCUASimulator.Classes.XmlParser;
using Xunit;

namespace OPCUASimulator.Tests
{
    public class SimulatorTests : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file, so the file already exists before a test
        /// writes to it.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void SavedSettingsAreReadBack()
        {
            var simulator = new Simulator
            {
                ConfigurationFile = file,
                SimulatorControl = new SimulatorControl
                {
                    ServerPort = 4841,
                    AutoStart = true,
                    AutoTrustClientCertificates = true,
                    SecuritySettings = new SecuritySettings { None = true, Basic256 = true, Basic128Rsa15 = true, Basic256Sha256 = true }
                },
                DataStructure = new DataStructure()
            };

            // The error text is passed as the assertion message, so a failed save shows why it
            // failed.
            Assert.True(simulator.SaveXmlConfigurationFile(true, out var error), error);
            var loaded = Simulator.CreateSimulatorClassFromConfigurationFile(file);

            Assert.Equal(file, loaded.ConfigurationFile);
            var control = loaded.SimulatorControl;
            Assert.Equal(4841, control.ServerPort);
            Assert.True(control.AutoStart);
            Assert.True(control.AutoTrustClientCertificates);
            // Minimized is not set on the saved control, yet it must read back as true after a
            // save called with true.
            Assert.True(control.Minimized);
            Assert.True(control.SecuritySettings.None && control.SecuritySettings.Basic256 && control.SecuritySettings.Basic128Rsa15 && control.SecuritySettings.Basic256Sha256);
        }

        [Fact]
        public void MissingOrMalformedFileGivesNull()
        {
            // The XML stops after its opening elements, so it cannot be deserialized. This file
            // and a path that does not exist must both give null rather than throw.
            File.WriteAllText(file, "<OPCServerConfiguration><SimulatorControl>");

            Assert.Null(Simulator.CreateSimulatorClassFromConfigurationFile(file + ".missing"));
            Assert.Null(Simulator.CreateSimulatorClassFromConfigurationFile(file));
        }

        [Fact]
        public void VariablesOfAllTopNodesAreAddedUp()
        {
            var simulator = new Simulator
            {
                DataStructure = new DataStructure { Nodes = new List<Node> { Node.CreateDefaultMotorNode(1), Node.CreateDefaultControllerNode(1) } }
            };

            // The two top nodes are counted together: a default motor and a default controller
            // give 8 in all.
            Assert.Equal(8, simulator.GetTotalNumberOfVariablesInServer());
        }

        [Fact]
        public void ShippedConfigurationServesTheDefaultArea()
        {
            Simulator simulator;
            // The file is read from the test's base directory, so it must be copied to the output
            // next to the test assembly.
            using (var reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OPCUASimulator.config.xml")))
            {
                simulator = (Simulator)new XmlSerializer(typeof(Simulator)).Deserialize(reader);
            }

            var control = simulator.SimulatorControl;
            Assert.Equal(4840, control.ServerPort);
            Assert.False(control.AutoStart || control.Minimized || control.AutoTrustClientCertificates);
            Assert.True(control.SecuritySettings.None);
            Assert.False(control.SecuritySettings.Basic256 || control.SecuritySettings.Basic128Rsa15 || control.SecuritySettings.Basic256Sha256);
            Assert.Equal("OPCServerObjects", simulator.DataStructure.Nodes[0].Name);
            Assert.Equal(8, simulator.GetTotalNumberOfVariablesInServer());
        }
    }
}

/*
 * Drives an OpcNode on a ServerManager with the server's internal client, which browses the
 * in-memory address space and routes value reads and writes to the node manager that owns each
 * variable. This path runs OpcNode's own Read and Write with no network involved. A folder and a
 * variable are created first, then browsed, read before and after a simulated value, and written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OPCUASimulator.Classes;
using OPCUASimulator.Classes.XmlParser;
using UnifiedAutomation.UaBase;
using UnifiedAutomation.UaServer;
using Xunit;

namespace OPCUASimulator.Tests
{
    /// <summary>
    /// On a server that was never started: Start refuses for want of a licence.
    /// </summary>
    public class OpcNodeTests
    {
        [Fact]
        public void ClientsReadAndWriteTheSimulatedVariable()
        {
            var server = new ServerManager();
            var opcNode = new OpcNode(server);
            var ns = opcNode.SimulatorAttributesNamespaceIndex;
            var area = new Node { Name = "Area1", FullName = "Area1", InstanceNamespaceIndex = ns, ParentNodeId = ObjectIds.ObjectsFolder };
            var folder = opcNode.CreateObject(server.DefaultRequestContext, ConnectionInfo.NewObjectSettings(area));
            var variable = new Variable { Name = "Temperature", FullName = "Area1.Temperature", Type = "Integer", MinAsString = "40", MaxAsString = "60", VariationFlagAsString = "True", InstanceNamespaceIndex = ns, ParentNodeId = folder.NodeId };
            var tag = opcNode.CreateVariable(server.DefaultRequestContext, ConnectionInfo.NewVariableSettings(variable));
            opcNode.SetVariableConfiguration(tag.NodeId, AttributesToSave.All, variable);
            var context = new RequestContext(server, new RequestHeader(), ServiceType.Read);
            var read = new List<ReadValueId> { new ReadValueId { NodeId = tag.NodeId, AttributeId = Attributes.Value } };

            // Browsing the Objects folder lists its children by display name, so the folder must
            // appear as Area1 under the id that CreateObject returned.
            var objects = server.InternalClient.Browse(context, null, new BrowseDescription { NodeId = ObjectIds.ObjectsFolder });
            Assert.Equal(folder.NodeId, objects.Single(x => x.DisplayName.Text == "Area1").NodeId);
            // This read comes before any value has been simulated and must report
            // BadNodeIdUnknown.
            Assert.Equal(StatusCodes.BadNodeIdUnknown, server.InternalClient.Read(context, TimestampsToReturn.Server, read)[0].StatusCode);

            // A Random seeded with 7 makes the drawn value repeatable, and the read after it must
            // return that same value with Good status.
            variable.SimulateNewValue(new Random(7));
            var value = server.InternalClient.Read(context, TimestampsToReturn.Server, read)[0];
            Assert.Equal(StatusCodes.Good, value.StatusCode);
            Assert.Equal(variable.Value, value.Value);

            // The write of 42 must reach the Variable object itself, which is why Value is checked
            // on the variable and not read back through the client.
            var write = new WriteValue { NodeId = tag.NodeId, AttributeId = Attributes.Value, Value = new DataValue(new Variant(42), DateTime.UtcNow) };
            Assert.Equal(StatusCodes.Good, server.InternalClient.Write(context, new List<WriteValue> { write })[0]);
            Assert.Equal(42, variable.Value);
        }
    }
}

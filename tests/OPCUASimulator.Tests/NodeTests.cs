using System.Collections.Generic;
using System.Linq;
using OPCUASimulator.Classes.XmlParser;
using Xunit;

namespace OPCUASimulator.Tests
{
    public class NodeTests
    {
        [Fact]
        public void DefaultAreaHoldsOneMotorAndOneController()
        {
            var area = Node.CreateDefaultAreaNode(3);

            Assert.Equal("Area3", area.Name);
            Assert.Equal(new[] { "Motor1", "Controller1" }, area.Nodes.Select(x => x.Name));
        }

        [Fact]
        public void VariablesOfNestedNodesAreCounted()
        {
            var area = Node.CreateDefaultAreaNode(1);
            area.Variables = new List<Variable>();

            Assert.Equal(8, area.GetNumberOfVariablesInBranch());
        }
    }
}

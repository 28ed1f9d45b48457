/*
 * Checks the default area tree from Node.CreateDefaultAreaNode: its two children, the count of
 * variables across its branch, and that Clone copies the child and variable lists rather than
 * sharing them.
 */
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

            // The area holds no variables of its own, so all 8 come from its motor and controller
            // children.
            Assert.Null(area.Variables);
            Assert.Equal(8, area.GetNumberOfVariablesInBranch());
        }

        [Fact]
        public void DefaultNodesCloneWithCopiedLists()
        {
            var area = Node.CreateDefaultAreaNode(1);
            var motor = area.Nodes[0];

            var areaClone = area.Clone();
            var motorClone = motor.Clone();

            Assert.Equal(new[] { "Motor1", "Controller1" }, areaClone.Nodes.Select(x => x.Name));
            Assert.NotSame(motor, areaClone.Nodes[0]);
            Assert.Null(areaClone.Variables);
            Assert.Equal(motor.Variables, motorClone.Variables);
            // Equal contents but a different list instance show that the variables list is copied.
            Assert.NotSame(motor.Variables, motorClone.Variables);
            Assert.Null(motorClone.Nodes);
        }
    }
}

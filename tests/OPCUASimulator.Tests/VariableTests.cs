/*
 * Tests how Variable draws simulated values. Default motor values stay within their limits, a
 * variable without variation keeps its minimum, fractional and reversed limits are honoured, the
 * type name is matched ignoring case, and an Integer with no limits reports default limits. A
 * Random seeded with 7 makes each drawn value repeatable.
 */
using System;
using System.Linq;
using OPCUASimulator.Classes.XmlParser;
using Xunit;

namespace OPCUASimulator.Tests
{
    public class VariableTests
    {
        [Fact]
        public void DefaultMotorVariablesGetValuesWithinTheirLimits()
        {
            var random = new Random(7);
            var motor = Node.CreateDefaultMotorNode(1).Variables.ToDictionary(x => x.Name);
            foreach (var variable in motor.Values)
            {
                variable.SimulateNewValue(random);
            }

            var current = Assert.IsType<double>(motor["Current"].Value);
            // Current must lie in the half-open range from -20 up to but not including 20.
            Assert.True(current >= -20 && current < 20, $"Current {current}");
            Assert.InRange(Assert.IsType<int>(motor["Temperature"].Value), 40, 59);
            Assert.IsType<bool>(motor["Status"].Value);
            Assert.Equal(10, Assert.IsType<string>(motor["LastMessage"].Value).Length);
        }

        [Fact]
        public void VariableWithoutVariationStaysAtItsMinimum()
        {
            var kp = Node.CreateDefaultControllerNode(1).Variables.Single(x => x.Name == "Kp");

            kp.SimulateNewValue(new Random(7));

            // Kp has no variation, so its value stays at its minimum, -20, stored as a double.
            Assert.Equal(-20.0, kp.Value);
        }

        [Fact]
        public void FractionalDoubleLimitsAreKept()
        {
            var variable = new Variable { Name = "Voltage", Type = "Double", MinAsString = "12.5", MaxAsString = "12.75", VariationFlagAsString = "True" };

            variable.SimulateNewValue(new Random(7));

            // The limit strings must come back unchanged, so reading 12.5 and 12.75 must not round
            // them.
            Assert.Equal("12.5", variable.MinAsString);
            Assert.Equal("12.75", variable.MaxAsString);
            var value = Assert.IsType<double>(variable.Value);
            Assert.True(value >= 12.5 && value < 12.75, $"Voltage {value}");
        }

        [Fact]
        public void ReversedLimitsAreSwappedAndWrittenBackBeforeAValueIsDrawn()
        {
            var variable = new Variable { Name = "Speed", Type = "Integer", MinAsString = "60", MaxAsString = "40", VariationFlagAsString = "True" };

            variable.SimulateNewValue(new Random(7));

            // Min 60 and max 40 are swapped in the limit strings themselves, and the value is then
            // drawn from 40 up to 59.
            Assert.Equal("40", variable.MinAsString);
            Assert.Equal("60", variable.MaxAsString);
            Assert.InRange(Assert.IsType<int>(variable.Value), 40, 59);
        }

        [Fact]
        public void TypeIsMatchedWithoutCaseAndAnUnknownTypeGivesString()
        {
            Assert.Equal(VariableType.Long, new Variable { Type = "lONG" }.VarType);
            // Float is not a known type name, so the type falls back to String.
            Assert.Equal(VariableType.String, new Variable { Type = "Float" }.VarType);
        }

        [Fact]
        public void IntegerWithoutLimitsSerializesTheDefaultLimits()
        {
            var variable = new Variable { Name = "Count", Type = "Integer" };

            Assert.Equal("0", variable.MinAsString);
            Assert.Equal("100", variable.MaxAsString);
        }
    }
}

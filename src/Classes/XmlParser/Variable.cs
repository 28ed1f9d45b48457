/*
 * Describes one simulated variable as read from XML and produces its values. The Type, Min, Max
 * and VariationFlag attributes are kept as text and read back as a VariableType, typed limits and
 * a bool, with defaults when a limit is missing. DataTypeId maps the type to an OPC UA data type
 * id. SimulateNewValue first sets Value to InitialValue, the lower limit or an empty or false
 * value. When variation is on, it then replaces that with a random value within the limits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using T.Library;
using UnifiedAutomation.UaBase;

namespace OPCUASimulator.Classes.XmlParser
{
    public enum VariableType
    {
        Double,
        Integer,
        Long,
        Boolean,
        String
    }

    public class Variable
    {
        /// <summary>
        /// Default limits used when the Min or Max text is empty; for strings, the maximum is the
        /// length of the generated text.
        /// </summary>
        const int DEFAULT_INTEGER_MIN_VALUE = 0;
        const int DEFAULT_INTEGER_MAX_VALUE = 100;
        const double DEFAULT_DOUBLE_MIN_VALUE = 0;
        const double DEFAULT_DOUBLE_MAX_VALUE = 100;
        const int DEFAULT_STRING_LENGTH = 10;

        /// <summary>
        /// Raw attribute text, left unparsed until Min or Max is read, so the current VarType
        /// decides how it is interpreted.
        /// </summary>
        private string minAsString;
        private string maxAsString;

        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Type")]
        public string Type
        {
            get { return TConvert.ToString(VarType); }
            set
            {
                // Matching ignores case, and unknown or null text falls back to String; for
                // example, "double" gives Double and "Float" gives String.
                if (String.Equals(value, "String", StringComparison.OrdinalIgnoreCase)) VarType = VariableType.String;
                else if (String.Equals(value, "Integer", StringComparison.OrdinalIgnoreCase)) VarType = VariableType.Integer;
                else if (String.Equals(value, "Boolean", StringComparison.OrdinalIgnoreCase)) VarType = VariableType.Boolean;
                else if (String.Equals(value, "Double", StringComparison.OrdinalIgnoreCase)) VarType = VariableType.Double;
                else if (String.Equals(value, "Long", StringComparison.OrdinalIgnoreCase)) VarType = VariableType.Long;
                else VarType = VariableType.String;
            }
        }
        [XmlIgnore]
        public bool VariationFlag { get; set; }
        [XmlAttribute("VariationFlag")]
        public string VariationFlagAsString
        {
            get { return TConvert.ToString(VariationFlag); }
            // Null or empty text means false.
            set { VariationFlag = string.IsNullOrEmpty(value) ? false : TConvert.ToBool(value); }
        }

        [XmlIgnore]
        public VariableType VarType { get; set; } = VariableType.String;
        [XmlIgnore]
        public string FullName { get; set; }
        [XmlIgnore]
        public ushort InstanceNamespaceIndex { get; set; }
        [XmlIgnore]
        private object Min
        {
            get
            {
                // Strings and booleans have no lower limit and give empty text. For Integer and
                // Double, empty text gives the default. For Long, empty text falls through and the
                // parse below turns it into 0. Integer text is parsed as a double and truncated,
                // so "12.7" gives 12.
                if (VarType == VariableType.String)
                {
                    return "";
                }
                else if (VarType == VariableType.Boolean)
                {
                    return "";
                }
                else if (string.IsNullOrEmpty(minAsString))
                {
                    if (VarType == VariableType.Integer)
                    {
                        return DEFAULT_INTEGER_MIN_VALUE;
                    }
                    else if (VarType == VariableType.Double)
                    {
                        return DEFAULT_DOUBLE_MIN_VALUE;
                    }
                }
                if (VarType == VariableType.Integer)
                {
                    return ConvertValueToIntInvariantCulture(minAsString);
                }
                else if (VarType == VariableType.Long)
                {
                    return TConvert.To<long>(ConvertValueToInvariantCulture(minAsString));
                }
                else if (VarType == VariableType.Double)
                {
                    return ConvertValueToInvariantCulture(minAsString);
                }
                return "";
            }
        }
        [XmlAttribute("Min")]
        public string MinAsString
        {
            get
            {
                // Serialization writes the computed limit rather than the raw text, so a missing
                // limit is written out as its default.
                if (Min != null) return TConvert.ToString(Min);
                return null;

            }
            set { minAsString = value;}
        }
        [XmlIgnore]
        private object Max
        {
            get
            {
                // Booleans have no limits. For String, Max is the generated length, 10 when unset,
                // and is parsed like the Integer case.
                if (VarType == VariableType.Boolean)
                {
                    return "";
                }
                else if (string.IsNullOrEmpty(maxAsString))
                {
                    if (VarType == VariableType.String)
                    {
                        return DEFAULT_STRING_LENGTH;
                    }
                    else if (VarType == VariableType.Integer)
                    {
                        return DEFAULT_INTEGER_MAX_VALUE;
                    }
                    else if (VarType == VariableType.Double)
                    {
                        return DEFAULT_DOUBLE_MAX_VALUE;
                    }
                }
                if (VarType == VariableType.String)
                {
                    return ConvertValueToIntInvariantCulture(maxAsString);
                }
                else if (VarType == VariableType.Integer)
                {
                    return ConvertValueToIntInvariantCulture(maxAsString);
                }
                else if (VarType == VariableType.Long)
                {
                    return TConvert.To<long>(ConvertValueToInvariantCulture(maxAsString));
                }
                else if (VarType == VariableType.Double)
                {
                    return ConvertValueToInvariantCulture(maxAsString);
                }
                return "";
            }
        }
        [XmlAttribute("Max")]
        public string MaxAsString
        {
            get
            {
                if (Max != null) return TConvert.ToString(Max);
                return null;
            }
            set { maxAsString = value; }
        }

        [XmlIgnore]
        public NodeId ParentNodeId { get; set; }
        [XmlIgnore]
        public NodeId NodeId { get; set; }
        [XmlIgnore]
        public NodeId ReferenceTypeId { get { return ReferenceTypeIds.HasComponent; } }
        [XmlIgnore]
        public NodeId DataTypeId
        {
            get
            {
                // Integer maps to Int32 and Long to Int64; anything else maps to String.
                if (VarType == VariableType.Double) return DataTypeIds.Double;
                else if (VarType == VariableType.Integer) return DataTypeIds.Int32;
                else if (VarType == VariableType.Long) return DataTypeIds.Int64;
                else if (VarType == VariableType.Boolean) return DataTypeIds.Boolean;
                else if (VarType == VariableType.String) return DataTypeIds.String;
                return DataTypeIds.String;
            }
        }

        [XmlIgnore]
        public object Value { get; set; }

        [XmlIgnore]
        public object InitialValue
        {
            get
            {
                // String starts empty and Boolean starts false; the numeric types start at their
                // lower limit.
                if (VarType == VariableType.String)
                {
                    return string.Empty;
                }
                if (VarType == VariableType.Boolean)
                {
                    return false;
                }
                object initialValue = null;
                if (VarType == VariableType.Integer)
                {
                    int min = TConvert.ToInt(Min);
                    int max = TConvert.ToInt(Max);
                    // Reading this value has a side effect, here and in the Double and Long blocks
                    // below. Reversed limits are swapped and written back through MinAsString and
                    // MaxAsString. For example, Min 60 and Max 40 give an initial 40, and the
                    // stored limits become 40 and 60.
                    if (min > max)
                    {
                        int placeholder = min;
                        min = max;
                        max = placeholder;
                        MinAsString = TConvert.ToString(min);
                        MaxAsString = TConvert.ToString(max);
                    }
                    initialValue = min;
                }
                if (VarType == VariableType.Double)
                {
                    double min = TConvert.ToDouble(Min);
                    double max = TConvert.ToDouble(Max);
                    if (min > max)
                    {
                        double placeholder = min;
                        min = max;
                        max = placeholder;
                        MinAsString = TConvert.ToString(min);
                        MaxAsString = TConvert.ToString(max);
                    }
                    initialValue = min;
                }                
                if (VarType == VariableType.Long)
                {
                    long min = TConvert.To<long>(Min);
                    long max = TConvert.To<long>(Max);
                    if (min > max)
                    {
                        long placeholder = min;
                        min = max;
                        max = placeholder;
                        MinAsString = TConvert.ToString(min);
                        MaxAsString = TConvert.ToString(max);
                    }
                    initialValue = min;
                }
                return initialValue;
            }
        }

        public void SimulateNewValue(Random random)
        {
            // Value first becomes the initial value, and with variation off it stays there.
            // Reading InitialValue also puts reversed limits in order before they are used below.
            Value = InitialValue;
            if (!VariationFlag)
            {
                return;
            }
            object newValue = null;
            if (VarType == VariableType.String)
            {
                // Max is the length, 10 by default.
                newValue = GetRandomString(Max, random);
            }
            else if (VarType == VariableType.Boolean)
            {
                newValue = random.Next(0, 2) == 1;
            }
            else if (VarType == VariableType.Integer)
            {
                int min = TConvert.ToInt(Min);
                int max = TConvert.ToInt(Max);
                // Next excludes its upper bound, so Temperature with limits 40 and 60 yields 40 to
                // 59.
                newValue = random.Next(min, max);
            }
            else if (VarType == VariableType.Double)
            {
                double min = TConvert.ToDouble(Min);
                double max = TConvert.ToDouble(Max);
                // Scales a value in [0, 1) into the range, so Current with limits -20 and 20 gives
                // values from -20 up to, but not including, 20.
                newValue = random.NextDouble() * (max - min) + min;
            }
            else if (VarType == VariableType.Long)
            {
                // Scaled like Double, so limits beyond the int range keep their values.
                long min = TConvert.To<long>(Min);
                long max = TConvert.To<long>(Max);
                newValue = min + (long)(random.NextDouble() * (max - min));
            }

            Value = newValue;
        }


        public static List<Variable> CreateDefaultVariablesForMotor()
        {
            // Motor defaults: all five variables vary; Status and LastMessage use no limits, and
            // LastMessage gets the default length.
            return new List<Variable>() { 
                new Variable { Name = "Current", Type = "Double", MinAsString="-20", MaxAsString = "20", VariationFlagAsString = "true"},
                new Variable { Name = "Voltage", Type = "Double",MinAsString="12", MaxAsString = "14", VariationFlagAsString = "true"},
                new Variable { Name = "Temperature", Type = "Integer", MinAsString="40", MaxAsString = "60", VariationFlagAsString = "true"},
                new Variable { Name = "Status", Type = "Boolean", VariationFlagAsString = "true"},
                new Variable { Name = "LastMessage", Type = "String", VariationFlagAsString = "true"}
            };
        }

        public static List<Variable> CreateDefaultVariablesForController()
        {
            // Same limits as the motor's first three, but with variation off, so these keep their
            // initial values.
            return new List<Variable>() {
                new Variable { Name = "Kp", Type = "Double", MinAsString="-20", MaxAsString = "20", VariationFlagAsString = "false"},
                new Variable { Name = "Ki", Type = "Double",MinAsString="12", MaxAsString = "14", VariationFlagAsString = "false"},
                new Variable { Name = "Setpoint", Type = "Integer", MinAsString="40", MaxAsString = "60", VariationFlagAsString = "false"},
            };
        }

        /// <summary>
        /// The cast truncates toward zero.
        /// </summary>
        private int ConvertValueToIntInvariantCulture(object inputValue)
        {
            return (int)ConvertValueToInvariantCulture(inputValue);
        }

        /// <summary>
        /// Parses with the invariant culture, so a decimal point is always a dot. Null gives 0, and
        /// unparsable text is caught and also gives 0.
        /// </summary>
        private double ConvertValueToInvariantCulture(object inputValue)
        {
            try
            {
                IFormatProvider culture = CultureInfo.InvariantCulture;
                return Convert.ToDouble(inputValue, culture);
            }
            catch { }
            return 0;
        }

        private string GetRandomString(object max, Random random)
        {
            // Character codes run from 65 to 121, since Next excludes 122. A length of zero or
            // less gives an empty string.
            int num = ConvertValueToIntInvariantCulture(max);
            String str = String.Empty;
            for (int i = 0; i < num; i++)
            {
                Char c = (Char)random.Next(65, 122);
                str += c.ToString();
            }
            return str;
        }
    }
}

/*
 * Produces random simulation values for a VariableType between optional bounds that default to 0
 * and 100. Bounds are converted with the invariant culture, with a failed conversion counting as
 * zero, and are swapped when given in reverse. Unknown types yield null.
 */
using System;
using System.Globalization;
using OPCUASimulator.Classes.XmlParser;

namespace OPCUASimulator.Classes
{
    abstract class SimulationHelper
    {
        public static object GetValue(VariableType eDataType, Random random, object min = null, object max = null)
        {
            if (min == null)
                min = 0;
            if (max == null)
                max = 100;

            if (eDataType == VariableType.Double)
            {
                double dMin = ConvertValueToInvariantCulture(min);
                double dMax = ConvertValueToInvariantCulture(max);
                if (dMin > dMax)
                {
                    double dUp = dMin;
                    dMin = dMax;
                    dMax = dUp;
                }

                // Uniform in [min, max); e.g. bounds 10 and 20 give values from 10 up to but not
                // including 20.
                return random.NextDouble() * (dMax - dMin) + dMin;
            }

            if (eDataType == VariableType.Boolean)
            {
                // Returns an int, 0 or 1, not a bool.
                return random.Next(2);
            }

            if (eDataType == VariableType.Integer)
            {
                int iMin = ConvertValueToIntInvariantCulture(min);
                int iMax = ConvertValueToIntInvariantCulture(max);
                if (iMin > iMax)
                {
                    int iUp = iMin;
                    iMin = iMax;
                    iMax = iUp;
                }

                // The upper bound is exclusive: the defaults give 0 to 99, and equal bounds return
                // that bound.
                return random.Next(iMin, iMax);
            }

            if (eDataType == VariableType.Long)
            {
                // Goes through the Integer path, so values stay within int range; the cast unboxes
                // the int before widening.
                return (long)(int)GetValue(VariableType.Integer, random, min, max);
            }

            if (eDataType == VariableType.String)
            {
                int iMinLenght = ConvertValueToIntInvariantCulture(min);
                int iMaxLenght = ConvertValueToIntInvariantCulture(max);

                var maxLength = Math.Max(iMinLenght, iMaxLenght);
                // Length is the larger bound, or 5 when that is zero, so min sets no lower length;
                // a negative length gives an empty string.
                maxLength = maxLength == 0 ? 5 : maxLength;


                return GetRandomString(maxLength, random);
            }

            return null;
        }

        static int ConvertValueToIntInvariantCulture(object inputValue)
        {
            // The cast truncates toward zero, e.g. 2.9 becomes 2.
            return (int)ConvertValueToInvariantCulture(inputValue);
        }
        static long ConvertValueToLongInvariantCulture(object inputValue)
        {
            return (long)ConvertValueToInvariantCulture(inputValue);
        }
        static double ConvertValueToInvariantCulture(object inputValue)
        {
            try
            {
                IFormatProvider culture = CultureInfo.InvariantCulture;
                return Convert.ToDouble(inputValue, culture);
            }
            catch (Exception)
            {

                return 0.0;
            }
           
        }
        static string GetRandomString(int max, Random random)
        {
            string retValue = string.Empty;

            for (int i = 0; i < max; i++)
            {
                // Codes 65 to 121 give 'A' through 'y', including the six symbols between 'Z' and
                // 'a'.
                char ch = (char)random.Next(65, 122);
                retValue += ch;
            }

            return retValue;
        }
    }
}

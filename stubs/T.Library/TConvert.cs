// Stand-in for TConvert of T.Library, the maker's helper library, which no registry serves.
// Plain conversions in the invariant culture, so configuration files read the same on every machine;
// null gives "" or the type's default. Only the members the project calls are here.
using System;
using System.Globalization;

namespace T.Library
{
    public static class TConvert
    {
        public static string ToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        public static double ToDouble(object value)
        {
            return To<double>(value);
        }

        public static int ToInt(object value)
        {
            return To<int>(value);
        }

        /// <summary>
        /// Reads "true", "True" and "false" as ToString(bool) writes them.
        /// </summary>
        public static bool ToBool(object value)
        {
            return To<bool>(value);
        }

        public static T To<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

using System.Collections;
using System.Globalization;

namespace Selmelio.Core
{
    /// <summary>
    /// Lenient conversions: a value that cannot be read gives the type's default.
    /// </summary>
    public static class Converters
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Invariant text of a value; dates as yyyy-MM-dd HH:mm:ss, null as "".
        /// </summary>
        public static string ToString(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return string.Empty;
                case string s:
                    return s;
                case DateTime d:
                    return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        public static int ToInteger(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return 0;
                case int i:
                    return i;
                case bool b:
                    return b ? 1 : 0;
                case Enum e:
                    return Convert.ToInt32(e, CultureInfo.InvariantCulture);
            }
            var text = ToString(value).Trim();
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result)) return result;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
            return 0;
        }

        public static double ToDouble(object value)
        {
            if (value is double d) return d;
            double.TryParse(ToString(value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var result);
            return result;
        }

        /// <summary>
        /// True for true, on, yes and any number but 0.
        /// </summary>
        public static bool ToBoolean(object value)
        {
            if (value is bool b) return b;
            var text = ToString(value).Trim().ToLowerInvariant();
            switch (text)
            {
                case "true":
                case "on":
                case "yes":
                    return true;
            }
            return ToDouble(text) != 0;
        }

        public static DateTime ToDateTime(object value)
        {
            if (value is DateTime d) return d;
            if (!DateTime.TryParse(ToString(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                DateTime.TryParseExact(ToString(value), DateTimeExtensions.DashedFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            return result;
        }

        public static T To<T>(object value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is T t) return t;
            if (type == typeof(string)) return (T)(object)ToString(value);
            if (value == null || value is DBNull || (value is string s && s.Length == 0 && type != typeof(string)))
                return default;
            if (type == typeof(int)) return (T)(object)ToInteger(value);
            if (type == typeof(double)) return (T)(object)ToDouble(value);
            if (type == typeof(bool)) return (T)(object)ToBoolean(value);
            if (type == typeof(DateTime)) return (T)(object)ToDateTime(value);
            if (type.IsEnum) return (T)Enum.ToObject(type, ToInteger(value));
            try
            {
                return (T)Convert.ChangeType(ToString(value), type, CultureInfo.InvariantCulture);
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// True when the value's type implements the interface of that full name.
        /// </summary>
        public static bool HasInterface(object value, string interfaceFullName)
        {
            return value != null && value.GetType().GetInterfaces().Any(i => i.FullName == interfaceFullName);
        }

        public static bool IsSerializable(object value)
        {
            return value is iSerializable;
        }

        public static bool IsSerializableArray(object value)
        {
            return value is IEnumerable<iSerializable>;
        }
    } // Converters
} // Selmelio.Core

using System.Globalization;
using System.Text;

namespace Selmelio.Core
{
    public static class StringExtensions
    {
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string OrDefault(this string value, string defaultValue)
        {
            return value.IsEmpty() ? defaultValue : value;
        }

        /// <summary>
        /// The first length characters, or all of a shorter string.
        /// </summary>
        public static string Left(this string value, int length)
        {
            if (value == null) return string.Empty;
            return value.Length <= length ? value : value.Substring(0, Math.Max(0, length));
        }

        public static string Right(this string value, int length)
        {
            if (value == null) return string.Empty;
            return value.Length <= length ? value : value.Substring(value.Length - Math.Max(0, length));
        }

        public static string StripStarting(this string value, string start)
        {
            if (value == null || start.IsEmpty()) return value;
            return value.StartsWith(start, StringComparison.OrdinalIgnoreCase) ? value.Substring(start.Length) : value;
        }

        public static string StripTrailing(this string value, string end)
        {
            if (value == null || end.IsEmpty()) return value;
            return value.EndsWith(end, StringComparison.OrdinalIgnoreCase) ? value.Substring(0, value.Length - end.Length) : value;
        }

        public static string EnsureNoTrailingSlash(this string value)
        {
            return value.StripTrailing("/").StripTrailing("\\");
        }

        public static string DoReplace(this string value, string oldValue, string newValue)
        {
            if (value.IsEmpty() || oldValue.IsEmpty()) return value;
            return value.Replace(oldValue, newValue ?? string.Empty);
        }

        /// <summary>
        /// True when value contains the text.
        /// </summary>
        public static bool Exists(this string value, string text)
        {
            return value != null && text != null && value.Contains(text);
        }

        public static bool IsSameAs(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Appends item, with the separator when the list is not empty.
        /// </summary>
        public static string AddToList(this string list, string item, string separator)
        {
            return list.IsEmpty() ? item : list + separator + item;
        }

        public static StringBuilder AddToList(this StringBuilder list, string item, string separator)
        {
            if (list.Length > 0) list.Append(separator);
            return list.Append(item);
        }

        /// <summary>
        /// Replaces [key] and {key} with the value.
        /// </summary>
        public static string PopulatePlaceholder(this string data, string key, string value)
        {
            if (data == null) return data;
            return data.Replace("[" + key + "]", value ?? string.Empty).Replace("{" + key + "}", value ?? string.Empty);
        }

        public static string ReplacePlaceholder(this string data, string key, int value)
        {
            return data.PopulatePlaceholder(key, value.ToString());
        }

        public static int ToInteger(this string value)
        {
            return Converters.ToInteger(value);
        }

        public static double ToDouble(this string value)
        {
            return Converters.ToDouble(value);
        }

        public static bool ToBool(this string value)
        {
            return Converters.ToBoolean(value);
        }

        public static T To<T>(this string value)
        {
            return Converters.To<T>(value);
        }

        /// <summary>
        /// The value as an SQL string literal.
        /// </summary>
        public static string Quote(this string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        public static int ToValue(this Enum value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        public static string Join(this IEnumerable<int> values, string separator)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// The values, comma separated.
        /// </summary>
        public static string ToStringList(this IEnumerable<string> values)
        {
            return string.Join(",", values);
        }
    } // StringExtensions
} // Selmelio.Core

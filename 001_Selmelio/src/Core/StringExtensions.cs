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

        public static bool NotEmpty(this string value)
        {
            return !value.IsEmpty();
        }

        public static bool IsNotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The UTF-8 bytes of the text in Base64; null gives an empty string.
        /// </summary>
        public static string ToBase64(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        /// <summary>
        /// The text whose UTF-8 bytes the Base64 value holds; empty for null, empty or invalid
        /// Base64.
        /// </summary>
        public static string FromBase64(this string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A random string of length letters and digits, as NumberExtensions.RandomString.
        /// </summary>
        public static string RandomString(int length)
        {
            return length.RandomString();
        }

        public static string OrDefault(this string value, string defaultValue)
        {
            return value.IsEmpty() ? defaultValue : value;
        }

        /// <summary>
        /// The default is computed only when the value is empty.
        /// </summary>
        public static string OrDefault(this string value, Func<string> defaultValueGetter)
        {
            return value.IsEmpty() ? defaultValueGetter() : value;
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

        /// <summary>
        /// Appends item to a comma separated list.
        /// </summary>
        public static string AddToList(this string list, string item)
        {
            return list.AddToList(item, ",");
        }

        public static StringBuilder AddToList(this StringBuilder list, string item, string separator)
        {
            if (list.Length > 0) list.Append(separator);
            return list.Append(item);
        }

        /// <summary>
        /// Replaces [key] and {key}, in any letter case ({KEY} for "key"), with the value.
        /// </summary>
        public static string PopulatePlaceholder(this string data, string key, string value)
        {
            if (data == null) return data;
            return data.Replace("[" + key + "]", value ?? string.Empty, StringComparison.OrdinalIgnoreCase).Replace("{" + key + "}", value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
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

        /// <summary>
        /// The member's name as written: Layouts.Horizontal gives "Horizontal".
        /// </summary>
        public static string ToName(this Enum value)
        {
            return value.ToString();
        }

        /// <summary>
        /// The member's name as words: DoesNotContain gives "Does Not Contain", HTMLPage gives
        /// "HTML Page", Not_Set gives "Not Set".
        /// </summary>
        public static string ToLabel(this Enum value)
        {
            var name = value.ToString().Replace('_', ' ');
            name = System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            return System.Text.RegularExpressions.Regex.Replace(name, " {2,}", " ").Trim();
        }

        /// <summary>
        /// A name written in title case as words: "FirstName" gives "First Name", "IPAddress"
        /// gives "IP Address", "Address1" gives "Address 1", "Not_Set" gives "Not Set".
        /// </summary>
        public static string ToLabelFromTitleCase(this string value)
        {
            if (value.IsEmpty()) return string.Empty;
            var name = value.Replace('_', ' ');
            name = System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])|(?<=[A-Za-z]{2})(?=[0-9])", " ");
            return System.Text.RegularExpressions.Regex.Replace(name, " {2,}", " ").Trim();
        }

        /// <summary>
        /// The class's name as words, without the generic arity: SalesReport gives "Sales Report",
        /// List`1 gives "List".
        /// </summary>
        public static string ToLabel(this Type type)
        {
            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick > 0) name = name.Substring(0, tick);
            return name.ToLabelFromTitleCase();
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 bytes; null counts as "".
        /// </summary>
        public static string ToMD5(this string value)
        {
            var hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// The value escaped for a query string or form value; null counts as "".
        /// </summary>
        public static string Escape(this string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// True when the value contains any of the words, ignoring case.
        /// </summary>
        public static bool Has(this string value, IEnumerable<string> words)
        {
            if (value == null || words == null) return false;
            return words.Any(w => w != null && value.Contains(w, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The value with every occurrence of text removed.
        /// </summary>
        public static string Strip(this string value, string text)
        {
            if (value.IsEmpty() || text.IsEmpty()) return value;
            return value.Replace(text, string.Empty);
        }

        public static DateTime ToDateTime(this string value)
        {
            return Converters.ToDateTime(value);
        }

        public static bool IsEmpty(this StringBuilder value)
        {
            return value == null || value.Length == 0;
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
        /// The values as an HTML list, each HTML-encoded: ["a", "b"] gives
        /// "&lt;ul&gt;&lt;li&gt;a&lt;/li&gt;&lt;li&gt;b&lt;/li&gt;&lt;/ul&gt;".
        /// </summary>
        public static string ToUL(this IEnumerable<string> values)
        {
            var html = new StringBuilder("<ul>");
            foreach (var value in values ?? Enumerable.Empty<string>())
            {
                html.Append("<li>").Append(System.Net.WebUtility.HtmlEncode(value)).Append("</li>");
            }
            return html.Append("</ul>").ToString();
        }

        /// <summary>
        /// True when the value is one email address (name@domain), without a display name.
        /// </summary>
        public static bool IsEmail(this string value)
        {
            if (value.IsEmpty()) return false;
            var text = value.Trim();
            return System.Net.Mail.MailAddress.TryCreate(text, out var address)
                && address.Address == text
                && address.Host.Contains('.');
        }

        /// <summary>
        /// The values, comma separated.
        /// </summary>
        public static string ToStringList(this IEnumerable<string> values)
        {
            return string.Join(",", values);
        }

        /// <summary>
        /// True when the text starts with one of the prefixes, compared exactly.
        /// </summary>
        public static bool StartsWithAny(this string value, IEnumerable<string> prefixes)
        {
            if (value == null) return false;
            return prefixes.Any(p => !string.IsNullOrEmpty(p) && value.StartsWith(p, StringComparison.Ordinal));
        }

        /// <summary>
        /// The text ending in one "/": "/about" gives "/about/"; an empty text gives "/".
        /// </summary>
        public static string EnsureTrailingSlash(this string value)
        {
            if (value.IsEmpty()) return "/";
            return value.EndsWith("/") ? value : value + "/";
        }

        /// <summary>
        /// The current time as digits, year first (20240305143000), for unique names and for
        /// busting caches.
        /// </summary>
        public static string TimeStamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The names of the values of an enum by their numbers; of values that share a number, the
        /// first declared is kept.
        /// </summary>
        public static Dictionary<int, string> ToEnumDictionary<TEnum>() where TEnum : Enum
        {
            var result = new Dictionary<int, string>();
            foreach (var name in Enum.GetNames(typeof(TEnum)))
            {
                result.TryAdd(Convert.ToInt32(Enum.Parse(typeof(TEnum), name)), name);
            }
            return result;
        }

        /// <summary>
        /// Same as ToEnumDictionary&lt;TEnum&gt;, for an enum type known only at run time.
        /// </summary>
        public static Dictionary<int, string> ToEnumDictionary(this Type enumType)
        {
            var result = new Dictionary<int, string>();
            foreach (var name in Enum.GetNames(enumType))
            {
                result.TryAdd(Convert.ToInt32(Enum.Parse(enumType, name)), name);
            }
            return result;
        }

        /// <summary>
        /// Same as ToEnumDictionary, with the labels of the values (see ToLabel) instead of their
        /// names.
        /// </summary>
        public static Dictionary<int, string> ToEnumLabelDictionary<TEnum>() where TEnum : Enum
        {
            var result = new Dictionary<int, string>();
            foreach (var name in Enum.GetNames(typeof(TEnum)))
            {
                var value = (Enum)Enum.Parse(typeof(TEnum), name);
                result.TryAdd(Convert.ToInt32(value), value.ToLabel());
            }
            return result;
        }

        /// <summary>
        /// Pieces of text that mark a request as an attack or a probe: script injection, path
        /// traversal, SQL injection and the addresses that scanners try.
        /// </summary>
        public static string[] Baddies { get; } = new string[]
        {
            "<script",
            "</script",
            "javascript:",
            "vbscript:",
            "onerror=",
            "onload=",
            "../",
            "..\\",
            "%2e%2e",
            "/etc/passwd",
            "union select",
            "union all select",
            "information_schema",
            "sleep(",
            "benchmark(",
            "xp_cmdshell",
            "exec(",
            "eval(",
            "base64_decode",
            "wp-admin",
            "wp-login",
            "xmlrpc.php",
            "phpmyadmin",
            ".env",
            ".git/",
        };

        /// <summary>
        /// Each word starting with a capital: "john smith" gives "John Smith".
        /// </summary>
        public static string Capitalize(this string value)
        {
            if (value.IsEmpty()) return value;
            var chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (i == 0 || char.IsWhiteSpace(chars[i - 1])) chars[i] = char.ToUpperInvariant(chars[i]);
            }
            return new string(chars);
        }

        /// <summary>
        /// Lower-case letters and digits joined by single dashes: "My Site.com" gives "my-site-com".
        /// </summary>
        public static string ToSlug(this string value)
        {
            if (value.IsEmpty()) return string.Empty;
            var slug = new StringBuilder();
            foreach (var c in value.Trim().ToLowerInvariant())
            {
                if (char.IsLetterOrDigit(c)) slug.Append(c);
                else if (slug.Length > 0 && slug[slug.Length - 1] != '-') slug.Append('-');
            }
            return slug.ToString().Trim('-');
        }

        /// <summary>
        /// Replaces [placeholder] and {placeholder} with the value, as PopulatePlaceholder.
        /// </summary>
        public static string FillPlaceholder(this string data, string placeholder, string value)
        {
            return data.PopulatePlaceholder(placeholder, value);
        }

        public static string FillPlaceholder(this string data, string placeholder, StringBuilder value)
        {
            return data.PopulatePlaceholder(placeholder, value?.ToString());
        }

        /// <summary>
        /// The value is computed only when the text holds the placeholder.
        /// </summary>
        public static string FillPlaceholder(this string data, string placeholder, Func<string> value)
        {
            if (data == null) return data;
            if (!data.Contains("[" + placeholder + "]", StringComparison.OrdinalIgnoreCase) && !data.Contains("{" + placeholder + "}", StringComparison.OrdinalIgnoreCase)) return data;
            return data.PopulatePlaceholder(placeholder, value());
        }

        public static StringBuilder FillPlaceholder(this StringBuilder data, string placeholder, string value)
        {
            if (data == null) return data;
            var text = data.ToString().PopulatePlaceholder(placeholder, value);
            return data.Clear().Append(text);
        }

        /// <summary>
        /// Fills the placeholder of every key with its value.
        /// </summary>
        public static string FillPlaceholders(this string data, IEnumerable<KeyValuePair<string, string>> values)
        {
            if (data == null || values == null) return data;
            foreach (var item in values)
            {
                data = data.PopulatePlaceholder(item.Key, item.Value);
            }
            return data;
        }

        /// <summary>
        /// The texts the pattern matches: its first group where it has groups, else the whole
        /// match. "url\((.+?)\)" on "url(a.png) url(b.png)" gives "a.png" and "b.png".
        /// </summary>
        public static List<string> FindPattern(this string value, string pattern)
        {
            var result = new List<string>();
            if (value.IsEmpty()) return result;
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(value, pattern))
            {
                result.Add(match.Groups.Count > 1 ? match.Groups[1].Value : match.Value);
            }
            return result;
        }

        /// <summary>
        /// Puts the attributes into the first tag of the html: "&lt;div class="a"&gt;" and
        /// " data-x=\"1\"" give "&lt;div class="a" data-x="1"&gt;". Html without a tag is left as it is.
        /// </summary>
        public static string AddAttributes(this string html, string attributes)
        {
            if (html.IsEmpty() || attributes.IsEmpty()) return html;
            var start = html.IndexOf('<');
            if (start < 0) return html;
            var end = html.IndexOf('>', start);
            if (end < 0) return html;
            var insertAt = end > start && html[end - 1] == '/' ? end - 1 : end;
            var text = attributes.StartsWith(" ") ? attributes : " " + attributes;
            return html.Insert(insertAt, text);
        }

        /// <summary>
        /// The extension of a file name in lower case, without the dot: "Photo.JPG" gives "jpg".
        /// </summary>
        public static string FileExtension(this string filename)
        {
            if (filename.IsEmpty()) return string.Empty;
            var name = filename.Replace('\\', '/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            var index = name.LastIndexOf('.');
            return index < 0 ? string.Empty : name.Substring(index + 1).ToLowerInvariant();
        }

        /// <summary>
        /// True when the value contains any of the words, ignoring case; found holds those it
        /// contains.
        /// </summary>
        public static bool HasAny(this string value, IEnumerable<string> words, out string[] found)
        {
            if (value.IsEmpty() || words == null)
            {
                found = new string[0];
                return false;
            }
            found = words.Where(w => !w.IsEmpty() && value.Contains(w, StringComparison.OrdinalIgnoreCase)).ToArray();
            return found.Length > 0;
        }

        public static List<string> ToList(string[] values)
        {
            return new List<string>(values ?? new string[0]);
        }

        /// <summary>
        /// Fills every placeholder of the values, as PopulatePlaceholder.
        /// </summary>
        public static string PopulatePlaceholders(this string data, Dictionary<string, string> values)
        {
            foreach (var value in values)
            {
                data = data.PopulatePlaceholder(value.Key, value.Value);
            }
            return data;
        }

        /// <summary>
        /// Turns typographic quotes (as pasted from a word processor) into plain ones.
        /// </summary>
        public static string FixQuotes(this string value)
        {
            if (value.IsEmpty())
            {
                return value;
            }
            return value
                .Replace('\u2018', '\'').Replace('\u2019', '\'').Replace('\u201A', '\'').Replace('\u201B', '\'')
                .Replace('\u201C', '"').Replace('\u201D', '"').Replace('\u201E', '"').Replace('\u201F', '"');
        }

        /// <summary>
        /// The integers of a comma list: "3,5,x" gives 3, 5 and 0.
        /// </summary>
        public static int[] ToIntegerArray(this string value)
        {
            if (value.IsEmpty())
            {
                return new int[0];
            }
            return value.Split(',').Where(v => !v.Trim().IsEmpty()).Select(v => v.Trim().ToInteger()).ToArray();
        }

        /// <summary>
        /// True when the path or url names an image file by its extension.
        /// </summary>
        public static bool IsImage(this string path)
        {
            if (path.IsEmpty())
            {
                return false;
            }
            var clean = path.Split('?', '#')[0];
            var dot = clean.LastIndexOf('.');
            if (dot < 0 || clean.LastIndexOf('/') > dot)
            {
                return false;
            }
            return FileInfoExtensions.ImageFileExtensions.Contains(clean.Substring(dot + 1).ToLowerInvariant());
        }

        /// <summary>
        /// The video id of a YouTube url (watch?v=, youtu.be/, embed/, shorts/ or v/ forms); empty
        /// when the url holds none.
        /// </summary>
        public static string ParseYoutubeIdFromUrl(this string url)
        {
            if (url.IsEmpty())
            {
                return string.Empty;
            }
            var match = System.Text.RegularExpressions.Regex.Match(url,
                @"(?:youtube(?:-nocookie)?\.com/(?:watch\?(?:.*&)?v=|embed/|shorts/|v/|live/)|youtu\.be/)([A-Za-z0-9_-]{11})",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }
    } // StringExtensions
} // Selmelio.Core

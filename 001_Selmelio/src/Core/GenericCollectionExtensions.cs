using System.Collections;

namespace Selmelio.Core
{
    public static class GenericCollectionExtensions
    {
        /// <summary>
        /// Runs the action on each item in order and reports the progress after each one: the share
        /// of the items done, times total (so a total of 1 gives a fraction, 100 a percentage). The
        /// progress is reported only when it moves by a whole percent, and once at the end.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<double> progress, Action<T> action, double total)
        {
            var list = items as IList<T> ?? items.ToList();
            var lastPercent = -1;
            for (var i = 0; i < list.Count; i++)
            {
                action(list[i]);
                var done = (i + 1.0) / list.Count;
                var percent = (int)(done * 100);
                if (percent == lastPercent) continue;
                lastPercent = percent;
                progress?.Invoke(done * total);
            }
        }

        public static bool IsList(this object value)
        {
            return value is IList;
        }

        public static bool IsDictionary(this object value)
        {
            return value is IDictionary;
        }

        /// <summary>
        /// Null when the key is missing.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }

        /// <summary>
        /// The value of key converted to T as Converters.To does it: the default of T when the key
        /// is missing or its text cannot be read, so Get&lt;int&gt;("page") of "2" gives 2.
        /// </summary>
        public static T Get<T>(this IDictionary<string, string> dictionary, string key)
        {
            return Converters.To<T>(dictionary.Get(key));
        }

        /// <summary>
        /// Copies every entry of from, replacing the values of keys both hold.
        /// </summary>
        public static void Extend<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> from)
        {
            foreach (var item in from)
            {
                dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Copies every entry of from, replacing the values of keys both hold, and returns the
        /// dictionary, so calls can be chained.
        /// </summary>
        public static Dictionary<TKey, TValue> Extend<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> from)
        {
            foreach (var item in from)
            {
                dictionary[item.Key] = item.Value;
            }
            return dictionary;
        }

        /// <summary>
        /// Removes the key when present; false when it was not there.
        /// </summary>
        public static bool TryRemove<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.Remove(key);
        }

        /// <summary>
        /// The items by key; of items with the same key the last is kept.
        /// </summary>
        public static Dictionary<TKey, T> ToDictionaryLookup<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            var result = new Dictionary<TKey, T>();
            foreach (var item in items)
            {
                result[key(item)] = item;
            }
            return result;
        }

        /// <summary>
        /// Puts the value under the key unless it is null (a value not given), and returns the
        /// dictionary, so calls can be chained.
        /// </summary>
        public static Dictionary<string, string> Include(this Dictionary<string, string> dictionary, string key, string value)
        {
            if (value != null)
            {
                dictionary[key] = value;
            }
            return dictionary;
        }

        /// <summary>
        /// For an update: puts the value under the key only when it is given and differs from
        /// the current value.
        /// </summary>
        public static Dictionary<string, string> Include(this Dictionary<string, string> dictionary, string key, string value, string currentValue)
        {
            if (value != null && value != currentValue)
            {
                dictionary[key] = value;
            }
            return dictionary;
        }

        /// <summary>
        /// Adds the value under the key, or replaces the value the key has.
        /// </summary>
        public static void Set<TKey, TValue>(this System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Adds the value under the key, or replaces the value the key has.
        /// </summary>
        public static void Set<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        public static bool HasInterface(this Type type, Type other)
        {
            return other.IsAssignableFrom(type);
        }

        /// <summary>
        /// The types that can be created as a T: classes assignable to T that are neither abstract
        /// nor open generic, in the order given.
        /// </summary>
        public static Type[] TypesFor<T>(this IEnumerable<Type> types)
        {
            return types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(T).IsAssignableFrom(t)).ToArray();
        }

        /// <summary>
        /// The full name of the type with nested types joined by "." instead of "+", e.g.
        /// "Selmelio.Core.EnvironmentConfiguration.SslConfiguration".
        /// </summary>
        public static string NormalizedName(this Type type)
        {
            return type.FullName?.Replace("+", ".");
        }

        /// <summary>
        /// The value of the public constant or static field name of the type, converted to T; the
        /// default of T when the type has no such field.
        /// </summary>
        public static T GetConstant<T>(this Type type, string name)
        {
            var field = type.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
            if (field == null)
            {
                return default;
            }
            return Converters.To<T>(field.GetValue(null));
        }

        /// <summary>
        /// The public constants of the type whose value is a T, keyed by field name.
        /// </summary>
        public static Dictionary<string, T> GetConstants<T>(this Type type)
        {
            var result = new Dictionary<string, T>();
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy))
            {
                if (field.IsLiteral && !field.IsInitOnly && field.GetRawConstantValue() is T value)
                {
                    result[field.Name] = value;
                }
            }
            return result;
        }

        /// <summary>
        /// The items as a concurrent dictionary; of items with the same key the first is kept.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<T, TKey, TValue>(this IEnumerable<T> items, Func<T, TKey> key, Func<T, TValue> value)
        {
            var result = new System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue>();
            foreach (var item in items)
            {
                result.TryAdd(key(item), value(item));
            }
            return result;
        }

        /// <summary>
        /// Each text as an integer, in order; a text that is not a number gives 0.
        /// </summary>
        public static List<int> ToIntegerList(this IEnumerable<string> values)
        {
            return values.Select(v => v.ToInteger()).ToList();
        }

        /// <summary>
        /// The public instance properties of the type, keyed by lower-case name.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentDictionary<string, System.Reflection.PropertyInfo> PublicProperties(this Type type)
        {
            var result = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Reflection.PropertyInfo>();
            foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                result.TryAdd(property.Name.ToLowerInvariant(), property);
            }
            return result;
        }

        /// <summary>
        /// The public readable properties whose values are plain text, numbers, booleans, dates or
        /// enums (or nullable ones), keyed by lower-case name.
        /// </summary>
        public static Dictionary<string, System.Reflection.PropertyInfo> StringablePublicProperties(this Type type)
        {
            return type.PublicProperties()
                .Where(p => p.Value.CanRead && p.Value.GetIndexParameters().Length == 0 && IsStringable(p.Value.PropertyType))
                .ToDictionary(p => p.Key, p => p.Value);
        }

        private static bool IsStringable(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid);
        }

        /// <summary>
        /// The public static methods of the type that take one item of the type and return a
        /// value StringablePublicProperties would keep (text, a number, a date...): computed
        /// columns such as static string FullName(Person p).
        /// </summary>
        public static System.Reflection.MethodInfo[] StringableStaticMethods(this Type type)
        {
            return type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Where(m => !m.IsGenericMethodDefinition && !m.IsSpecialName
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(type)
                    && IsStringable(m.ReturnType))
                .ToArray();
        }

        /// <summary>
        /// The property's value of the item as a database value: booleans as 1 or 0, enums as
        /// their number, dates as yyyy-MM-dd HH:mm:ss; null for null.
        /// </summary>
        public static string GetDatabaseValue(this System.Reflection.PropertyInfo property, object item)
        {
            switch (property.GetValue(item))
            {
                case null:
                    return null;
                case bool b:
                    return b ? "1" : "0";
                case Enum e:
                    return Convert.ToInt64(e, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                case var value:
                    return Converters.ToString(value);
            }
        }

        /// <summary>
        /// The value's text, or null for null.
        /// </summary>
        public static string ToNullableString(this object value)
        {
            return value == null ? null : Converters.ToString(value);
        }

        /// <summary>
        /// A copy of the dictionary, with the same key comparer.
        /// </summary>
        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return new Dictionary<TKey, TValue>(dictionary, dictionary.Comparer);
        }

        /// <summary>
        /// Takes the "id" entry out of the values, which are returned.
        /// </summary>
        public static Dictionary<string, string> RemoveId(this Dictionary<string, string> values)
        {
            foreach (var key in values.Keys.Where(k => k.Equals("id", StringComparison.OrdinalIgnoreCase)).ToArray()) values.Remove(key);
            return values;
        }
    } // GenericCollectionExtensions
} // Selmelio.Core

using System.Reflection;
using Newtonsoft.Json;

namespace Selmelio.Core
{
    /// <summary>
    /// Copies the simple public properties of a T (text, numbers, booleans, dates, enums and their
    /// nullable forms) to and from a row of text values. A property is keyed by its JsonProperty
    /// name, else by its name in lower case; reading matches keys in any case, and a property
    /// marked JsonIgnore is left out both ways.
    /// </summary>
    public class TypePopulator<T> where T : class
    {
        private static readonly (string Key, PropertyInfo Property, MethodInfo Converter)[] Properties = PropertiesOf(typeof(T));

        private static (string Key, PropertyInfo Property, MethodInfo Converter)[] PropertiesOf(Type type) => type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType) && !p.IsDefined(typeof(JsonIgnoreAttribute), true))
            .Select(p => (p.GetCustomAttribute<JsonPropertyAttribute>(true)?.PropertyName ?? p.Name.ToLowerInvariant(), p, typeof(Converters).GetMethod(nameof(Converters.To)).MakeGenericMethod(p.PropertyType)))
            .ToArray();

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        /// <summary>
        /// The properties of the item's own class, so an item held as a base type keeps its own.
        /// </summary>
        public Dictionary<string, string> ToDataDictionary(T item)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (key, property, _) in item.GetType() == typeof(T) ? Properties : PropertiesOf(item.GetType()))
            {
                var value = property.GetValue(item);
                result[key] = value == null ? null : value is Enum e ? Converters.ToInteger(e).ToString() : Converters.ToString(value);
            }
            return result;
        }

        /// <summary>
        /// A new T (it needs a parameterless constructor) with each property whose key is in data
        /// set from it; properties without a key keep their defaults.
        /// </summary>
        public T CreateInstance(Dictionary<string, string> data)
        {
            var item = Activator.CreateInstance<T>();
            var values = new Dictionary<string, string>(data, StringComparer.OrdinalIgnoreCase);
            foreach (var (key, property, converter) in Properties)
            {
                if (values.TryGetValue(key, out var value) || values.TryGetValue(property.Name, out value))
                {
                    property.SetValue(item, converter.Invoke(null, new object[] { value }));
                }
            }
            return item;
        }
    } // TypePopulator
} // Selmelio.Core

using System.Reflection;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// The values to create or update a record of T with: the properties marked JsonProperty,
    /// under their JSON names. A null property is left out. It can be passed wherever the values
    /// of a new record are asked for.
    /// </summary>
    public abstract class DataModel<T>
    {
        /// <summary>
        /// The value the item holds now under the JSON name.
        /// </summary>
        public abstract string GetPropertyValue(T item, string property);

        private IEnumerable<KeyValuePair<string, string>> Values()
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<JsonPropertyAttribute>();
                if (attribute == null || !property.CanRead) continue;
                var value = property.GetDatabaseValue(this);
                if (value == null) continue;
                yield return new KeyValuePair<string, string>(attribute.PropertyName ?? property.Name.ToLowerInvariant(), value);
            }
        }

        public Dictionary<string, string> ToCreate()
        {
            var values = new Dictionary<string, string>();
            foreach (var value in Values()) values[value.Key] = value.Value;
            return values;
        }

        /// <summary>
        /// Only the values that differ from the item's.
        /// </summary>
        public Dictionary<string, string> ToUpdate(T item)
        {
            var values = new Dictionary<string, string>();
            foreach (var value in Values())
            {
                if (GetPropertyValue(item, value.Key) != value.Value) values[value.Key] = value.Value;
            }
            return values;
        }

        public static implicit operator Dictionary<string, string>(DataModel<T> model)
        {
            return model.ToCreate();
        }
    } // DataModel
}

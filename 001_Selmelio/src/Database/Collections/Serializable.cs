using Selmelio.Core;

namespace Selmelio.Database.Collections
{
    /// <summary>
    /// A plain copy of an item. Its public properties are its columns, by lower-cased name; null
    /// values are left out.
    /// </summary>
    public class Serializable : iSerializable
    {
        public string Name { get; set; }

        public virtual Dictionary<string, string> ToCreate()
        {
            var values = new Dictionary<string, string>();
            foreach (var property in GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(this);
                if (value != null) values[property.Name.ToLowerInvariant()] = Converters.ToString(value);
            }
            return values;
        }
    } // Serializable
} // Selmelio.Database.Collections

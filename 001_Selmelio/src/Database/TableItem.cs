using Selmelio.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selmelio.Database
{
    /// <summary>
    /// An object made from one row of a table; Data is that row.
    /// </summary>
    public abstract class TableItem
    {
        protected TableItem(DatabaseTableRecord record)
        {
            Data = record;
        }

        [JsonIgnore]
        public DatabaseTableRecord Data { get; }
    } // TableItem

    /// <summary>
    /// The values a new row of T is made from.
    /// </summary>
    public abstract class TableItemModel<T> where T : TableItem
    {
        /// <summary>
        /// The row to insert, column by column: by default every property the model serializes,
        /// under its JSON name, as text (dates as yyyy-MM-dd HH:mm:ss, objects and arrays as
        /// JSON).
        /// </summary>
        public virtual Dictionary<string, string> ToCreate()
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in JObject.FromObject(this).Properties())
            {
                result[property.Name] = property.Value is JValue value
                    ? (value.Value == null ? null : Converters.ToString(value.Value))
                    : property.Value.ToString(Formatting.None);
            }
            return result;
        }
    } // TableItemModel

    /// <summary>
    /// The items of one table. Rows are read through Table as they are needed.
    /// </summary>
    public abstract class TableItems<T, TModel>
        where T : TableItem
        where TModel : TableItemModel<T>
    {
        protected TableItems(DatabaseTable table)
        {
            Table = table;
        }

        public DatabaseTable Table { get; }

        public abstract T CreateInstance(DatabaseTableRecord row);

        /// <summary>
        /// The item of the row with that id; false when the table has no such row.
        /// </summary>
        public bool Get(int id, out T item)
        {
            if (Table.Records.Get(id, out var row))
            {
                item = CreateInstance(row);
                return true;
            }
            item = null;
            return false;
        }
    } // TableItems
} // Selmelio.Database

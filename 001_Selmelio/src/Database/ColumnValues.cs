/*
 * Holds the column values of one row write together with their table. Each ColumnValue keeps a key
 * and raw string and, through QuotedValue, turns the string into an SQL literal by the column's
 * type, which is looked up on the table when asked for.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Database
{
    /// <summary>
    /// The values of one row to write, in the order given.
    /// </summary>
    public class ColumnValues : List<ColumnValue>
    {
        public ColumnValues(DatabaseTable table)
        {
            Table = table;
        }

        /// <summary>
        /// Each dictionary entry becomes one ColumnValue, in the dictionary's enumeration order.
        /// </summary>
        public ColumnValues(DatabaseTable table, IDictionary<string, string> values) : this(table)
        {
            foreach (var value in values)
            {
                Add(new ColumnValue(table, value.Key, value.Value));
            }
        }

        public DatabaseTable Table { get; }

        public IEnumerable<string> Keys => this.Select(i => i.Key);

        public bool ContainsKey(string key)
        {
            return this.Any(i => i.Key.IsSameAs(key));
        }

        /// <summary>
        /// Takes out every entry whose key matches by IsSameAs, not only the first.
        /// </summary>
        public void Remove(string key)
        {
            RemoveAll(i => i.Key.IsSameAs(key));
        }

        /// <summary>
        /// The original list is left as it is; the copy keeps the same table.
        /// </summary>
        public ColumnValues StripNullValues()
        {
            var result = new ColumnValues(Table);
            result.AddRange(this.Where(i => i.Value != null));
            return result;
        }

        public string ToJson()
        {
            // Two entries with exactly the same key make ToDictionary throw.
            return JsonConvert.SerializeObject(this.ToDictionary(i => i.Key, i => i.Value));
        }
    } // ColumnValues

    public class ColumnValue
    {
        public ColumnValue(DatabaseTable table, string key, string value)
        {
            Table = table;
            Key = key;
            Value = value;
        }

        private DatabaseTable Table { get; }
        public string Key { get; }
        public string Value { get; }

        /// <summary>
        /// The value as an SQL literal for its column's type.
        /// </summary>
        public string QuotedValue
        {
            get
            {
                // A key that the table has no column for yet is quoted as Text.
                var type = Table.Columns.All.TryGetValue(Key, out var column) ? column.Type : DatabaseTableColumnTypes.Text;
                return Table.Database.QuoteValue(type, Value);
            }
        }
    } // ColumnValue
} // Selmelio.Database

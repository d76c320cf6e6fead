using Selmelio.Core;
using System.Data;
using System.Globalization;

namespace Selmelio.Database
{
    /// <summary>
    /// One row: its id and its values as strings, keyed by column name in any case. An update
    /// writes the row and then its values here.
    /// </summary>
    public abstract class Record
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        protected Record(int id, Dictionary<string, string> data)
        {
            Id = id;
            Data = new Dictionary<string, string>(data, StringComparer.OrdinalIgnoreCase);
        }

        public int Id { get; }
        public Dictionary<string, string> Data { get; }

        /// <summary>
        /// Null when the row has no such column.
        /// </summary>
        public string Get(string key)
        {
            return Data.TryGetValue(key, out var value) ? value : null;
        }

        public T Get<T>(string key)
        {
            return Converters.To<T>(Get(key));
        }

        public bool Update(Dictionary<string, string> values, out string errorMessage)
        {
            if (!Save(values, out errorMessage)) return false;
            foreach (var value in values)
            {
                Data[value.Key] = value.Value;
            }
            return true;
        }

        public bool Update(string key, string value)
        {
            return Update(new Dictionary<string, string> { { key, value } }, out _);
        }

        public bool Update(string key, DateTime value)
        {
            return Update(key, value.ToString(DateFormat, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes the values to the row's table.
        /// </summary>
        protected abstract bool Save(Dictionary<string, string> values, out string errorMessage);

        internal static Dictionary<string, string> ToDictionary(DataRow row)
        {
            var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn column in row.Table.Columns)
            {
                data[column.ColumnName] = row.IsNull(column) ? null : Converters.ToString(row[column]);
            }
            return data;
        }
    } // Record

    /// <summary>
    /// A row of a DatabaseTable.
    /// </summary>
    public class DatabaseTableRecord : Record
    {
        public DatabaseTableRecord(DatabaseTable table, DataRow row) : this(table, ToDictionary(row))
        {
        }

        private DatabaseTableRecord(DatabaseTable table, Dictionary<string, string> data) : base(Converters.ToInteger(data.GetValueOrDefault(table.IdField)), data)
        {
            Table = table;
        }

        public DatabaseTable Table { get; }

        /// <summary>
        /// Without allowIdUpdate, an id among the data is left out.
        /// </summary>
        public bool Update(Dictionary<string, string> data, bool allowIdUpdate, out string errorMessage)
        {
            var values = allowIdUpdate ? data : data.Where(i => !i.Key.IsSameAs(Table.IdField)).ToDictionary(i => i.Key, i => i.Value);
            return Update(values, out errorMessage);
        }

        protected override bool Save(Dictionary<string, string> values, out string errorMessage)
        {
            return Table.Database.Updater(Table, Id, new ColumnValues(Table, values), out errorMessage);
        }
    } // DatabaseTableRecord
} // Selmelio.Database

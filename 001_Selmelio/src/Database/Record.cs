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
        /// Empty when the row has no such column or the value is null.
        /// </summary>
        public string Get(string key)
        {
            return Data.TryGetValue(key, out var value) && value != null ? value : string.Empty;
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

        public bool Update(string key, int value)
        {
            return Update(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool Update(string key, double value)
        {
            return Update(key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Booleans are stored as 1 and 0.
        /// </summary>
        public bool Update(string key, bool value)
        {
            return Update(key, value ? "1" : "0");
        }

        /// <summary>
        /// Any other value: enums are stored as their number.
        /// </summary>
        public bool Update<T>(string key, T value)
        {
            switch (value)
            {
                case Enum e:
                    return Update(key, Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                case bool b:
                    return Update(key, b);
                default:
                    return Update(key, value == null ? null : Converters.ToString(value));
            }
        }

        /// <summary>
        /// With isDraft the value goes to the draft of the column (see SetDraft), otherwise to
        /// the column itself.
        /// </summary>
        public bool Update<T>(string key, T value, bool isDraft)
        {
            if (isDraft)
            {
                return SetDraft(key, value == null ? null : Converters.ToString(value));
            }
            return Update(key, value);
        }

        /// <summary>
        /// Takes the values into this row without writing them, as when a fresher copy of the row
        /// has been read.
        /// </summary>
        public void Merge(Dictionary<string, string> values)
        {
            foreach (var value in values)
            {
                Data[value.Key] = value.Value;
            }
        }

        /// <summary>
        /// Reads the row again from its table and merges what it holds now. False when the row
        /// cannot be read.
        /// </summary>
        public bool Refresh()
        {
            if (!Load(out var data)) return false;
            Merge(data);
            return true;
        }

        /// <summary>
        /// True when the row holds any value.
        /// </summary>
        public bool Any => Data.Count > 0;

        /// <summary>
        /// The draft of a column's value is kept beside it, in the column of the same name with
        /// "_draft" added.
        /// </summary>
        public const string DraftSuffix = "_draft";

        public T GetDraft<T>(string key)
        {
            return Get<T>(key + DraftSuffix);
        }

        public bool SetDraft(string key, string value)
        {
            return Update(key + DraftSuffix, value);
        }

        /// <summary>
        /// A copy of the row, belonging to no table, in which every column with a draft holds its
        /// draft value.
        /// </summary>
        public Record ToDraftClone()
        {
            var data = new Dictionary<string, string>(Data, StringComparer.OrdinalIgnoreCase);
            foreach (var draft in Data.Where(p => p.Key.EndsWith(DraftSuffix, StringComparison.OrdinalIgnoreCase) && !p.Value.IsEmpty()))
            {
                data[draft.Key.Substring(0, draft.Key.Length - DraftSuffix.Length)] = draft.Value;
            }
            return new BasicRecord(Id, data);
        }

        /// <summary>
        /// Writes the values to the row's table.
        /// </summary>
        protected abstract bool Save(Dictionary<string, string> values, out string errorMessage);

        /// <summary>
        /// Reads the row's current values from its table.
        /// </summary>
        protected abstract bool Load(out Dictionary<string, string> data);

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

        protected override bool Load(out Dictionary<string, string> data)
        {
            data = Table.Records.Get(Id, out var record) ? record.Data : null;
            return data != null;
        }
    } // DatabaseTableRecord

    /// <summary>
    /// A row that belongs to no table: updates change only its values here.
    /// </summary>
    public class BasicRecord : Record
    {
        public BasicRecord(int id, Dictionary<string, string> data) : base(id, data)
        {
        }

        protected override bool Save(Dictionary<string, string> values, out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// There is no table to read it from again.
        /// </summary>
        protected override bool Load(out Dictionary<string, string> data)
        {
            data = null;
            return false;
        }
    } // BasicRecord
} // Selmelio.Database

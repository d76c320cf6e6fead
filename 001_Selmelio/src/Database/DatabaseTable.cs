using Selmelio.Core;
namespace Selmelio.Database
{
    public enum DatabaseTableRecordCallbackTypes
    {
        Inserted,
        Deleted,
        PageComplete
    }

    /// <summary>
    /// Tells a table's subscribers of a row inserted or deleted.
    /// </summary>
    public class DatabaseTableRecordCallback
    {
        public DatabaseTableRecordCallbackTypes Type { get; set; }
        public Record Record { get; set; }
        public int Id { get; set; }
    }

    public class DatabaseTable
    {
        public DatabaseTable(Database database, string name)
        {
            Database = database;
            Name = name;
            Columns = new DatabaseTableColumns(this);
            Records = new DatabaseTableRecords(this);
        }

        public Database Database { get; }
        public string Name { get; }
        public string IdField { get; set; } = "id";
        public DatabaseTableColumns Columns { get; }
        public DatabaseTableRecords Records { get; }

        /// <summary>
        /// The table's columns, comma separated.
        /// </summary>
        public string AllFields => Columns.All.Keys.Join(",");

        private List<Action<DatabaseTableRecordCallback>> Subscribers { get; } = new List<Action<DatabaseTableRecordCallback>>();

        public void Subscribe(Action<DatabaseTableRecordCallback> callback)
        {
            lock (Subscribers) Subscribers.Add(callback);
        }

        internal void Notify(DatabaseTableRecordCallback callback)
        {
            Action<DatabaseTableRecordCallback>[] subscribers;
            lock (Subscribers) subscribers = Subscribers.ToArray();
            foreach (var subscriber in subscribers)
            {
                subscriber(callback);
            }
        }

        /// <summary>
        /// Inserts a row. With allowIdInsert, an id in the data is kept.
        /// </summary>
        public bool Insert(Dictionary<string, string> data, bool allowIdInsert, out DatabaseTableRecord record, out string errorMessage)
        {
            var statement = new SqlStatements.Insert(this, data)
            {
                IsIdentityInsertOn = allowIdInsert && data.Keys.Any(k => k.IsSameAs(IdField))
            };
            if (!statement.IsIdentityInsertOn)
            {
                statement.Values.Remove(IdField);
            }
            if (!Database.Insert(statement, out int id, out errorMessage))
            {
                record = null;
                return false;
            }
            if (!Records.Get(id, out record))
            {
                record = null;
                errorMessage = $"[{Name}] row {id} was inserted but cannot be read";
                return false;
            }
            Notify(new DatabaseTableRecordCallback { Type = DatabaseTableRecordCallbackTypes.Inserted, Record = record, Id = id });
            return true;
        }

        public override string ToString()
        {
            return Name;
        }
    } // DatabaseTable
} // Selmelio.Database

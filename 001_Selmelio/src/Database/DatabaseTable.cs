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
        /// Marks a table whose rows are read only as they are asked for, never all at once (a
        /// log, say); collections over it keep no copy of every row.
        /// </summary>
        public bool IsLazy { get; set; }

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
            if (!UpdateQueue.Hooks.IsEnabled) return;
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

        /// <summary>
        /// Inserts a row without reading it back.
        /// </summary>
        public bool InsertQuick(Dictionary<string, string> data, out string errorMessage)
        {
            var statement = new SqlStatements.Insert(this, data);
            statement.Values.Remove(IdField);
            return Database.Insert(statement, out _, out errorMessage);
        }

        /// <summary>
        /// Every row of the table.
        /// </summary>
        public IEnumerable<DatabaseTableRecord> Select()
        {
            return Records.Fetch();
        }

        /// <summary>
        /// Calls back with each row matching where (all rows when empty), reading only the columns
        /// listed (all when empty), at most limit rows (all with 0).
        /// </summary>
        public void Select(string where, string columns, int limit, Action<Record> callback)
        {
            var select = new SqlStatements.Select(this)
            {
                Where = where,
                Columns = columns.IsEmpty() ? "*" : columns,
                Limit = limit
            };
            foreach (var record in Records.Fetch(select))
            {
                callback(record);
            }
        }

        public bool Delete(int id)
        {
            return Records.Delete(id, true, out _);
        }

        /// <summary>
        /// Creates the index on the server, adding the columns it names that the table lacks, as
        /// an insert does. False, with the reason, when it cannot (for example when an index of
        /// that name is already there).
        /// </summary>
        public bool CreateIndex(SqlStatements.CreateIndex statement, out string errorMessage)
        {
            return Columns.Ensure(statement.Columns.ToArray(), out errorMessage) && Database.Execute(Database.ToString(statement), out errorMessage);
        }

        public override string ToString()
        {
            return Name;
        }
    } // DatabaseTable
} // Selmelio.Database

using Selmelio.Core;
using System.Collections.Concurrent;

namespace Selmelio.Database
{
    /// <summary>
    /// The tables of a database, read from it on first use.
    /// </summary>
    public class DatabaseTables
    {
        public DatabaseTables(Database database)
        {
            Database = database;
            _All = new Lazy<ConcurrentDictionary<string, DatabaseTable>>(AllGetter, true);
        }

        public Database Database { get; }

        private Lazy<ConcurrentDictionary<string, DatabaseTable>> _All { get; }
        public IDictionary<string, DatabaseTable> All => _All.Value;

        private ConcurrentDictionary<string, DatabaseTable> AllGetter()
        {
            var result = new ConcurrentDictionary<string, DatabaseTable>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in TableNames())
            {
                result[name] = new DatabaseTable(Database, name);
            }
            return result;
        }

        private string[] TableNames() => Database.Select(Database.ToString(Database.SelectTablesStatement), row => Converters.ToString(row[0])).ToArray();

        /// <summary>
        /// Null when the database has no table of that name.
        /// </summary>
        public DatabaseTable Get(string name)
        {
            return All.TryGetValue(name, out var table) ? table : null;
        }

        /// <summary>
        /// Creates the table, with only its id column, when it is missing; a table that another
        /// program made since the list was read is taken. Null when it cannot be created.
        /// </summary>
        public DatabaseTable GetOrCreate(string name)
        {
            var table = Get(name);
            if (table != null) return table;
            lock (this)
            {
                table = Get(name);
                if (table != null) return table;
                if (TableNames().Contains(name, StringComparer.OrdinalIgnoreCase)) return _All.Value[name] = new DatabaseTable(Database, name);
                if (!Database.Execute(Database.CreateTableStatement(name, null), out var errorMessage))
                {
                    Database.Log($"[{name}] could not create table because {errorMessage}");
                    return null;
                }
                return _All.Value[name] = new DatabaseTable(Database, name);
            }
        }
    } // DatabaseTables
} // Selmelio.Database

/*
 * Reads and writes the rows of one named table for the async layer, opening a new connection for
 * each call. Before a read or write it makes sure the table exists and caches its column names
 * once. A write that names keys the cache lacks rereads the columns and adds only the ones still
 * missing. Queries match columns by equality or take a raw where clause, and turn each row into a
 * record of text values; failures are logged or returned as messages rather than thrown, except in
 * FirstOrCreate. Each record saves and reloads itself by its id through Update and Query.
 */
using Selmelio.Core;
using System.Data.Common;

namespace Selmelio.Database.Ado
{
    /// <summary>
    /// A table of the async layer. Conditions are column values matched with equals.
    /// </summary>
    public class DatabaseTable
    {
        internal DatabaseTable(Database database, string name)
        {
            Database = database;
            Name = name;
        }

        internal Database Database { get; }
        public string Name { get; }

        /// <summary>
        /// Null until the first Columns call; after that it is one shared set, changed under
        /// _Locker by EnsureColumns and Query.
        /// </summary>
        private HashSet<string> _Columns;
        private readonly object _Locker = new object();

        /// <summary>
        /// Creates the table when it is missing and reads its columns, once.
        /// </summary>
        private HashSet<string> Columns(DbConnection connection)
        {
            // Fast path without the lock once the set is known; the check is repeated inside the
            // lock because another thread may have filled it while this one waited.
            if (_Columns != null) return _Columns;
            lock (_Locker)
            {
                if (_Columns != null) return _Columns;
                using (var exists = connection.CreateCommand())
                {
                    exists.CommandText = Database.TableExistsStatement;
                    Database.AddParameter(exists, "@name", Name);
                    // A null scalar means the existence statement returned no row, so the table is
                    // created here, still under the lock.
                    if (exists.ExecuteScalar() == null)
                    {
                        Execute(connection, Database.CreateTableStatement(Name));
                    }
                }
                // The columns are read after any creation, so a table made just now reports the
                // columns its create statement gave it.
                return _Columns = ReadColumns(connection);
            }
        }

        private HashSet<string> ReadColumns(DbConnection connection)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = connection.CreateCommand())
            {
                // The condition "1 = 0" matches no row, so the reader carries only the column
                // names and no data.
                command.CommandText = Database.SelectStatement(Name, "1 = 0", null, 0);
                using (var reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        columns.Add(reader.GetName(i));
                    }
                }
            }
            return columns;
        }

        private void EnsureColumns(DbConnection connection, IEnumerable<string> keys)
        {
            // Calling Columns first makes sure the table exists and the cache is filled before
            // keys are compared with it.
            var columns = Columns(connection);
            lock (_Locker)
            {
                // The set ignores case, so a key "Name" counts as the column "name"; when nothing
                // is missing no SQL runs.
                var missing = keys.Where(k => !columns.Contains(k)).ToArray();
                if (missing.Length == 0) return;
                // Another writer (such as the main layer) may have added columns since they were
                // read, so they are read again before any is added.
                columns.UnionWith(ReadColumns(connection));
                // Only keys still absent after the reread get an add statement; for example, with
                // keys {name, age}, a cache of {id, name} and a reread that finds age, no column
                // is added.
                foreach (var key in missing.Where(k => !columns.Contains(k)))
                {
                    Execute(connection, Database.AddColumnStatement(Name, key));
                    columns.Add(key);
                }
            }
        }

        private static void Execute(DbConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        public IEnumerable<Record> Query()
        {
            return Query(null, null, 0);
        }

        public IEnumerable<Record> Query(Dictionary<string, string> conditions, int limit)
        {
            return Query(conditions, null, limit);
        }

        /// <summary>
        /// The rows whose columns equal the conditions, in orderBy's order, at most limit of them
        /// (all with 0). None when a condition names a column the table lacks.
        /// </summary>
        public IEnumerable<Record> Query(Dictionary<string, string> conditions, string orderBy, int limit)
        {
            var result = new List<Record>();
            try
            {
                using (var connection = Database.Open())
                {
                    var columns = Columns(connection);
                    // Null conditions give no keys, an empty where clause and so every row.
                    var keys = conditions?.Keys.ToArray() ?? new string[0];
                    if (keys.Any(k => !columns.Contains(k)))
                    {
                        // The columns may have been added by another writer since they were read.
                        lock (_Locker) columns.UnionWith(ReadColumns(connection));
                        // An unknown column yields an empty list, so no SQL is run against a
                        // column that does not exist.
                        if (keys.Any(k => !columns.Contains(k))) return result;
                    }

                    using (var command = connection.CreateCommand())
                    {
                        // Each key becomes a quoted column bound to @p0, @p1 and so on in key
                        // order; {name: "a", age: "3"} gives a = @p0 clause for name and one for
                        // age, joined with "and".
                        var where = keys.Select((k, i) => $"{Database.Quote(k)} = @p{i}").Join(" and ");
                        command.CommandText = Database.SelectStatement(Name, where, orderBy, limit);
                        for (int i = 0; i < keys.Length; i++)
                        {
                            // Values are sent as parameters and are never written into the SQL
                            // text.
                            Database.AddParameter(command, "@p" + i, conditions[keys[i]]);
                        }
                        Read(command, result);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; the caller gets the rows read before the failure,
                // often none.
                Hooks.Logger?.Invoke($"[{Name}] query failed because {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// The rows matching an SQL where clause, all of them with an empty one.
        /// </summary>
        public IEnumerable<Record> Query(string where)
        {
            var result = new List<Record>();
            try
            {
                using (var connection = Database.Open())
                {
                    // This call only makes sure the table exists; the where text is passed to SQL
                    // verbatim and its columns are not checked.
                    Columns(connection);
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = Database.SelectStatement(Name, where, null, 0);
                        Read(command, result);
                    }
                }
            }
            catch (Exception ex)
            {
                Hooks.Logger?.Invoke($"[{Name}] query failed because {ex.Message}");
            }
            return result;
        }

        private void Read(DbCommand command, List<Record> result)
        {
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Every value is turned into text, database nulls stay null, and the names
                        // can be looked up in any case.
                        data[reader.GetName(i)] = reader.IsDBNull(i) ? null : Converters.ToString(reader.GetValue(i));
                    }
                    result.Add(new TableRecord(this, data));
                }
            }
        }

        /// <summary>
        /// Adds the columns the table lacks, making the table when it is missing.
        /// </summary>
        public void AddColumns(IEnumerable<string> keys)
        {
            try
            {
                using (var connection = Database.Open())
                {
                    EnsureColumns(connection, keys);
                }
            }
            catch (Exception ex)
            {
                Hooks.Logger?.Invoke($"[{Name}] adding columns failed because {ex.Message}");
            }
        }

        public bool Insert(Dictionary<string, string> values, out Record record, out string errorMessage)
        {
            try
            {
                using (var connection = Database.Open())
                {
                    // The row is inserted on this connection; Query then reads it back on a second
                    // connection of its own.
                    int id = Insert(connection, values);
                    record = Query(new Dictionary<string, string> { { "id", id.ToString() } }, 1).FirstOrDefault();
                    // If the row cannot be read back, the method returns false even though the row
                    // was inserted.
                    errorMessage = record == null ? $"[{Name}] row {id} was inserted but cannot be read" : null;
                    return record != null;
                }
            }
            catch (Exception ex)
            {
                record = null;
                errorMessage = ex.Message;
                return false;
            }
        }

        public async Task<AsyncResult> InsertAsync(Dictionary<string, string> values)
        {
            try
            {
                using (var connection = await Database.OpenAsync())
                {
                    Insert(connection, values);
                }
                return AsyncResult.Success;
            }
            catch (Exception ex)
            {
                return new AsyncResult(ex.Message);
            }
        }

        private int Insert(DbConnection connection, Dictionary<string, string> values)
        {
            // Keys that IsSameAs treats as "id" are dropped, so the new row's id comes from the
            // database through InsertedIdSuffix.
            var keys = values.Keys.Where(k => !k.IsSameAs("id")).ToArray();
            EnsureColumns(connection, keys);
            using (var command = connection.CreateCommand())
            {
                // With no other keys the default values form is used; either way the suffix
                // selects the new id, which ExecuteScalar returns.
                command.CommandText = keys.Length == 0
                    ? $"insert into {Database.Quote(Name)} default values{Database.InsertedIdSuffix}"
                    : $"insert into {Database.Quote(Name)} ({keys.Select(Database.Quote).Join(",")}) values ({keys.Select((k, i) => "@p" + i).Join(",")}){Database.InsertedIdSuffix}";
                for (int i = 0; i < keys.Length; i++)
                {
                    Database.AddParameter(command, "@p" + i, values[keys[i]]);
                }
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public bool Update(int id, Dictionary<string, string> values, out string errorMessage)
        {
            var keys = values.Keys.Where(k => !k.IsSameAs("id")).ToArray();
            // Nothing to set: the method succeeds without opening a connection.
            if (keys.Length == 0)
            {
                errorMessage = null;
                return true;
            }
            // With id 9 and values {id: 5, name: "x"}, this sets only name to @p0 on the row whose
            // id is 9; the id in values is ignored.
            return Execute($"update {Database.Quote(Name)} set {keys.Select((k, i) => $"{Database.Quote(k)} = @p{i}").Join(",")} where id = @id", id, keys, values, out errorMessage);
        }

        public bool Delete(int id, out string errorMessage)
        {
            // With no keys, EnsureColumns adds no column but still creates the table when it is
            // missing; values may be null because the parameter loop does not run.
            return Execute($"delete from {Database.Quote(Name)} where id = @id", id, Array.Empty<string>(), null, out errorMessage);
        }

        /// <summary>
        /// Runs a statement on the row with the id, the keys' values taken as @p0, @p1 and so on,
        /// after the keys' columns are added to the table.
        /// </summary>
        private bool Execute(string commandText, int id, string[] keys, Dictionary<string, string> values, out string errorMessage)
        {
            try
            {
                using (var connection = Database.Open())
                {
                    EnsureColumns(connection, keys);
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = commandText;
                        for (int i = 0; i < keys.Length; i++)
                        {
                            Database.AddParameter(command, "@p" + i, values[keys[i]]);
                        }
                        // The id is bound as text, like every other parameter.
                        Database.AddParameter(command, "@id", id.ToString());
                        command.ExecuteNonQuery();
                    }
                }
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The first row, inserted empty when the table has none.
        /// </summary>
        public Record FirstOrCreate()
        {
            // Ordering by id with a limit of 1 picks the row with the lowest id.
            var record = Query(null, "id", 1).FirstOrDefault();
            if (record != null) return record;
            if (!Insert(new Dictionary<string, string>(), out record, out var errorMessage))
            {
                // Unlike the other members, this method throws when the row cannot be created or
                // read back.
                throw new Exception($"[{Name}] could not create the first row because {errorMessage}");
            }
            return record;
        }

        private class TableRecord : Record
        {
            /// <summary>
            /// The record's id comes from the row's "id" column.
            /// </summary>
            public TableRecord(DatabaseTable table, Dictionary<string, string> data) : base(Converters.ToInteger(data.GetValueOrDefault("id")), data)
            {
                Table = table;
            }

            private DatabaseTable Table { get; }

            /// <summary>
            /// Changed values are written back through Update using this record's id.
            /// </summary>
            protected override bool Save(Dictionary<string, string> values, out string errorMessage)
            {
                return Table.Update(Id, values, out errorMessage);
            }

            protected override bool Load(out Dictionary<string, string> data)
            {
                // Rereads the row by id; the result is false once the row no longer exists.
                data = Table.Query(new Dictionary<string, string> { { "id", Id.ToString() } }, 1).FirstOrDefault()?.Data;
                return data != null;
            }
        }
    } // DatabaseTable
} // Selmelio.Database.Ado

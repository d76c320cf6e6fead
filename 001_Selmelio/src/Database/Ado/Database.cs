using Selmelio.Core;
using System.Collections.Concurrent;
using System.Data.Common;

namespace Selmelio.Database.Ado
{
    /// <summary>
    /// A thin async layer over a database: plain SQL, and tables whose rows are read and written
    /// with parameters. A table is created when it is missing and a column when a write names it
    /// for the first time.
    /// </summary>
    public abstract class Database
    {
        protected Database()
        {
            Tables = new DatabaseTables(this);
        }

        public DatabaseTables Tables { get; }

        protected internal abstract DbConnection CreateConnection();

        /// <summary>
        /// SQL that answers one row when the table named by @name exists.
        /// </summary>
        protected internal abstract string TableExistsStatement { get; }

        protected internal abstract string CreateTableStatement(string table);

        protected internal abstract string AddColumnStatement(string table, string column);

        /// <summary>
        /// The SQL text after insert ... values (...) that selects the new row's id.
        /// </summary>
        protected internal abstract string InsertedIdSuffix { get; }

        protected internal abstract string SelectStatement(string table, string where, string orderBy, int limit);

        /// <summary>
        /// Called with each connection once it is open.
        /// </summary>
        protected internal virtual void OnOpened(DbConnection connection)
        {
        }

        protected internal virtual string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        public async Task<AsyncResult> ExecuteAsync(string sql)
        {
            try
            {
                using (var connection = await OpenAsync())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    await command.ExecuteNonQueryAsync();
                }
                return AsyncResult.Success;
            }
            catch (Exception ex)
            {
                return new AsyncResult(ex.Message);
            }
        }

        public Task<AsyncResult> InsertNonQueryAsync(string table, Dictionary<string, string> values)
        {
            return Tables.GetOrCreate(table).InsertAsync(values);
        }

        internal async Task<DbConnection> OpenAsync()
        {
            var connection = CreateConnection();
            try
            {
                await connection.OpenAsync();
                OnOpened(connection);
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        internal DbConnection Open()
        {
            var connection = CreateConnection();
            try
            {
                connection.Open();
                OnOpened(connection);
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        internal static void AddParameter(DbCommand command, string name, string value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = (object)value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    } // Database

    public class DatabaseTables
    {
        internal DatabaseTables(Database database)
        {
            Database = database;
        }

        private Database Database { get; }

        private ConcurrentDictionary<string, DatabaseTable> All { get; } = new ConcurrentDictionary<string, DatabaseTable>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The table of that name, created when the database lacks it.
        /// </summary>
        public DatabaseTable GetOrCreate(string name)
        {
            return All.GetOrAdd(name, n => new DatabaseTable(Database, n));
        }
    } // DatabaseTables
} // Selmelio.Database.Ado

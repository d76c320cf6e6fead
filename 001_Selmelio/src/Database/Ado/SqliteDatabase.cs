/*
 * Supplies the SQLite dialect for the Database base class. It opens connections to one database
 * file and builds the SQL text the base class runs to check for a table, create it, add columns,
 * insert and select. Table and column names go through Quote, while where and order-by clauses are
 * passed in as finished SQL.
 */
using Selmelio.Core;
using System.Data.Common;
using System.Data.SQLite;

namespace Selmelio.Database.Ado
{
    public class SqliteDatabase : Database
    {
        public SqliteDatabase(FileInfo databaseFile)
        {
            // Pooling reuses connections, which is why OnOpened rereads the schema; BusyTimeout
            // waits up to 30000 ms for a lock held by another connection before failing.
            ConnectionString = "Data Source=" + databaseFile.FullName + ";Version=3;Pooling=True;BusyTimeout=30000;";
        }

        private string ConnectionString { get; }

        protected internal override DbConnection CreateConnection()
        {
            return new SQLiteConnection(ConnectionString);
        }

        /// <summary>
        /// A pooled connection may hold the schema as it was before another connection changed a
        /// table; a read of the schema table makes it read the schema again, so a select sees
        /// every column.
        /// </summary>
        protected internal override void OnOpened(DbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master";
                command.ExecuteScalar();
            }
        }

        protected internal override string TableExistsStatement => "select 1 from sqlite_master where type = 'table' and name = @name";

        protected internal override string CreateTableStatement(string table)
        {
            // In SQLite an integer primary key is the rowid, so ids are assigned on insert and
            // last_insert_rowid reports them.
            return $"create table {Quote(table)} (id integer primary key)";
        }

        protected internal override string AddColumnStatement(string table, string column)
        {
            // Every added column is text, and existing rows read null for it.
            return $"alter table {Quote(table)} add {Quote(column)} text";
        }

        /// <summary>
        /// Appended to an insert so the same command also returns the new row's id.
        /// </summary>
        protected internal override string InsertedIdSuffix => ";select last_insert_rowid();";

        protected internal override string SelectStatement(string table, string where, string orderBy, int limit)
        {
            // An empty where or orderBy and a limit of 0 or less leave that clause out; for
            // example, limit 10 adds " limit 10" and limit 0 returns every row.
            return $"select * from {Quote(table)}"
                + (where.IsEmpty() ? "" : " where " + where)
                + (orderBy.IsEmpty() ? "" : " order by " + orderBy)
                + (limit > 0 ? " limit " + limit : "");
        }
    } // SqliteDatabase
} // Selmelio.Database.Ado

/*
 * Supplies the SQL Server specifics to the Database base class. It builds an SqlConnection from
 * the connection string it keeps, and gives statement text for checking whether a table exists,
 * creating a table with an identity id, adding text columns, reading back a new id and selecting
 * rows. Table and column names go through Quote; the where and order-by text is appended as given.
 */
using Selmelio.Core;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Selmelio.Database.Ado
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString)
        {
            ConnectionString = connectionString;
        }

        private string ConnectionString { get; }

        protected internal override DbConnection CreateConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        protected internal override string TableExistsStatement => "select 1 from sys.tables where name = @name";

        protected internal override string CreateTableStatement(string table)
        {
            return $"create table {Quote(table)} (id int identity primary key)";
        }

        protected internal override string AddColumnStatement(string table, string column)
        {
            return $"alter table {Quote(table)} add {Quote(column)} nvarchar(max)";
        }

        /// <summary>
        /// Selects the identity value made in the current scope, cast to int, so the new row's id
        /// comes back as a single int.
        /// </summary>
        protected internal override string InsertedIdSuffix => ";select cast(scope_identity() as int);";

        protected internal override string SelectStatement(string table, string where, string orderBy, int limit)
        {
            // A limit of 0 or less adds no top clause; a limit of 5 gives "select top 5 * from"
            // followed by the quoted table.
            return $"select {(limit > 0 ? "top " + limit + " " : "")}* from {Quote(table)}"
                + (where.IsEmpty() ? "" : " where " + where)
                + (orderBy.IsEmpty() ? "" : " order by " + orderBy);
        }
    } // SqlDatabase
} // Selmelio.Database.Ado

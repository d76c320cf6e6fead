/*
 * Reads and deletes the rows of one table through its Database. Fetch runs a select built from
 * SqlStatements.Select, wraps each DataRow as a DatabaseTableRecord and materializes the array at
 * once; Get narrows the select to one id. Insert hands the work to the table. Delete builds a
 * delete statement whose condition compares IdField with the given ids, and only the single-id
 * overload can notify the table's subscribers.
 */
using Selmelio.Core;
namespace Selmelio.Database
{
    /// <summary>
    /// The rows of a table.
    /// </summary>
    public class DatabaseTableRecords
    {
        public DatabaseTableRecords(DatabaseTable table)
        {
            Table = table;
        }

        public DatabaseTable Table { get; }
        private Database Database => Table.Database;

        public int Count()
        {
            return Database.GetRecordsCount(Table);
        }

        public bool Get(int id, out DatabaseTableRecord record)
        {
            // Only the first row is kept if the condition matches more than one.
            record = Fetch(new SqlStatements.Select(Table) { Where = $"{Table.IdField} = {id}" }).FirstOrDefault();
            return record != null;
        }

        /// <summary>
        /// Null when the table has no row of that id.
        /// </summary>
        public DatabaseTableRecord Get(int id)
        {
            return Get(id, out var record) ? record : null;
        }

        public IEnumerable<DatabaseTableRecord> Fetch()
        {
            return Fetch(new SqlStatements.Select(Table));
        }

        public IEnumerable<DatabaseTableRecord> Fetch(SqlStatements.Select select)
        {
            // ToArray runs the query here, so enumerating the result again does not query again.
            return Database.Select(Database.ToString(select), row => new DatabaseTableRecord(Table, row)).ToArray();
        }

        /// <summary>
        /// The rows of the select, each made into a T.
        /// </summary>
        public T[] Fetch<T>(SqlStatements.Select select, Func<DatabaseTableRecord, T> producer)
        {
            return Fetch(select).Select(producer).ToArray();
        }

        public bool Insert(Dictionary<string, string> data, TableInsertOptions options, out Record record, out string errorMessage)
        {
            // The table does the insert; its record is handed back through the Record-typed out
            // parameter.
            var result = Table.Insert(data, false, out var inserted, out errorMessage);
            record = inserted;
            return result;
        }

        /// <summary>
        /// With notify, the table's subscribers hear of the deletion.
        /// </summary>
        public bool Delete(int id, bool notify, out string errorMessage)
        {
            // Subscribers are told only after the delete statement has succeeded.
            if (!Database.Execute(Database.DeleteFromStatement(Table.Name, $"{Table.IdField} = {id}"), out errorMessage))
                return false;
            if (notify)
            {
                Table.Notify(new DatabaseTableRecordCallback { Type = DatabaseTableRecordCallbackTypes.Deleted, Id = id });
            }
            return true;
        }

        public bool Delete(int[] ids, out string errorMessage)
        {
            // An empty array succeeds without running a statement, whose in-list would otherwise
            // be empty.
            if (ids.Length == 0)
            {
                errorMessage = null;
                return true;
            }
            // Example: ids {3, 7} with IdField "Id" give the condition "Id in (3,7)"; no
            // subscriber is notified on this path.
            return Database.Execute(Database.DeleteFromStatement(Table.Name, $"{Table.IdField} in ({ids.Join(",")})"), out errorMessage);
        }
    } // DatabaseTableRecords

    /// <summary>
    /// Options of a row insert.
    /// </summary>
    public class TableInsertOptions
    {
    }
} // Selmelio.Database

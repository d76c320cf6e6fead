/*
 * Serves as the base for one kind of database server. Subclasses supply the SQL text for selects,
 * inserts and table changes, and they run the statements. This base holds the read-only flag and
 * the logger, and builds two things lazily: the table list, which is read through
 * SelectTablesStatement and Select on first use, and the async Ado layer. Tables and the
 * collections call back into the abstract members for every read and write.
 */
using Selmelio.Core;
namespace Selmelio.Database
{
    /// <summary>
    /// A database the website keeps its tables in. Tables are read from the server and created
    /// when missing; columns that a write names for the first time are added.
    /// </summary>
    public abstract class Database
    {
        protected Database(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
            // Both Lazy values are built with thread safety on, so threads that reach them at the
            // same time share one instance. Deferring AdoDatabaseGetter also keeps the abstract
            // call out of this base constructor, which runs before the subclass has set its own
            // fields.
            _Tables = new Lazy<DatabaseTables>(() => new DatabaseTables(this), true);
            _AdoDatabase = new Lazy<Ado.Database>(AdoDatabaseGetter, true);
        }

        public bool IsReadOnly { get; }

        /// <summary>
        /// Makes sure a "name" column exists before a literal insert.
        /// </summary>
        public bool IsFlexEnabled { get; set; }

        /// <summary>
        /// The default reads Hooks.Logger at each call, so a later change to Hooks.Logger still
        /// applies. Setting Logger to null silences Log, because Log invokes it with ?.
        /// </summary>
        public Action<string> Logger { get; set; } = message => Hooks.Logger?.Invoke(message);

        public void Log(string message)
        {
            Logger?.Invoke(message);
        }

        private Lazy<DatabaseTables> _Tables { get; }
        public DatabaseTables Tables => _Tables.Value;

        private Lazy<Ado.Database> _AdoDatabase { get; }

        /// <summary>
        /// The async layer over the same database.
        /// </summary>
        public Ado.Database AdoDatabase => _AdoDatabase.Value;

        protected abstract Ado.Database AdoDatabaseGetter();

        #region Abstract
        public abstract SqlStatements.Select SelectTablesStatement { get; }
        public abstract string ToString(SqlStatements.Select statement);
        public abstract string ToString(SqlStatements.Insert statement);
        public abstract List<DatabaseTableColumnData> ColumnsDataFor(string tableName);
        public abstract string AlterTableAddFieldStatement(string table, string columnName, DatabaseTableColumnTypes type, int size);
        public abstract string AlterTableAlterColumnStatement(string table, string columnName, DatabaseTableColumnTypes type, int size);
        public abstract string ToType(DatabaseTableColumnTypes type, int size);
        public abstract DatabaseTableColumnTypes ToType(string columnType);
        public abstract string CreateTableStatement(string table, DatabaseTableColumnData[] columns);
        public abstract string DeleteFromStatement(string table, string clause);
        public abstract IEnumerable<T> Select<T>(string selectStatement, Func<System.Data.DataRow, T> producer);
        public abstract bool Insert(SqlStatements.Insert statement, out int id, out string errorMessage);
        public abstract bool InsertMany(DatabaseTable table, string[] columns, List<string[]> datas, out string errorMessage);
        public abstract bool Updater(DatabaseTable table, int id, ColumnValues values, out string errorMessage);
        public abstract bool Execute(string sqlStatement, out string errorMessage);
        public abstract bool Select(string sqlStatement, Dictionary<string, string> parameters, bool isStoredProcedure, out Dictionary<string, string>[] rows, out string errorMessage);
        #endregion

        #region Virtual
        public virtual bool IsConcurrencyEnabled()
        {
            return false;
        }

        /// <summary>
        /// Only the name and the columns from ColumnsDataFor are filled in; a database overrides
        /// this to add more.
        /// </summary>
        public virtual DatabaseTableData TableDataFor(string tableName)
        {
            return new DatabaseTableData
            {
                Name = tableName,
                Columns = ColumnsDataFor(tableName)
            };
        }

        public virtual string ToString(SqlStatements.CreateIndex statement)
        {
            // Names are used as given, without brackets. For example, an index "ix_a" on table
            // pages over name and parent becomes "create index ix_a on pages (name, parent)".
            return $"create index {statement.Name} on {statement.Table} ({statement.Columns.Join(", ")})";
        }

        public virtual string QuoteValue(DatabaseTableColumnTypes type, string value)
        {
            // A null value becomes the unquoted SQL NULL. The column type is ignored here, so only
            // overrides can format values by type.
            if (value == null) return "NULL";
            return value.Quote();
        }

        protected virtual string Bracketify(string name)
        {
            // Returns the name unchanged. Within this class, it wraps the table name only in
            // GetRecordsCount.
            return name;
        }

        /// <summary>
        /// Called with the columns a query looks rows up by; a database may index them.
        /// </summary>
        protected virtual void CreateIndexIfNecessary(string tableName, string[] columns)
        {
        }

        /// <summary>
        /// Lets other classes in the assembly reach the protected index hook.
        /// </summary>
        internal void EnsureIndex(string tableName, string[] columns)
        {
            CreateIndexIfNecessary(tableName, columns);
        }

        public virtual int GetRecordsCount(DatabaseTable table)
        {
            // Reads the first column of the first row. If the select yields no row, FirstOrDefault
            // makes the count 0.
            return Select($"select count(*) as total from {Bracketify(table.Name)}", row => Converters.ToInteger(row[0])).FirstOrDefault();
        }

        /// <summary>
        /// Writes whatever is pending; every write here goes to the server at once.
        /// </summary>
        public virtual void Flush()
        {
        }
        #endregion
    } // Database
} // Selmelio.Database

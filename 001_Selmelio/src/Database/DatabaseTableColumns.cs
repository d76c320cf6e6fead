/*
 * Describes table columns and keeps a per-table, case-insensitive cache of them that grows on
 * demand. The cache is filled lazily from Database.TableDataFor the first time All is read. Ensure
 * and GetOrCreate look a name up there; when it is absent they run the statement from
 * AlterTableAddFieldStatement and record the new column. Creation is serialized per
 * DatabaseTableColumns instance by a lock with a second lookup inside it, so two threads asking
 * for the same missing column issue the statement once. When the statement fails, the table's
 * columns are read again in case the column exists after all.
 */
using Selmelio.Core;
using System.Collections.Concurrent;

namespace Selmelio.Database
{
    public enum DatabaseTableColumnTypes
    {
        Text,
        Integer,
        Float,
        DateTime,
        Memo,
        Bool,
        /// <summary>
        /// Real, Blob and Boolean have the same underlying values as Float, Memo and Bool, so they
        /// compare equal and ToString may give either name.
        /// </summary>
        Real = Float,
        Blob = Memo,
        Boolean = Bool
    }

    public class DatabaseTableColumnData
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public DatabaseTableColumnTypes Type { get; set; }
        public bool AllowNulls { get; set; }
        public bool IsAutoIncrement { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsKey { get; set; }

        /// <summary>
        /// The column's type in the SQL of the given database.
        /// </summary>
        public string GetType(Database database)
        {
            // Turning the type into SQL text is left to the database, which receives both the type
            // and the size.
            return database.ToType(Type, Size);
        }
    }

    public class DatabaseTableData
    {
        public string Name { get; set; }
        public List<DatabaseTableColumnData> Columns { get; set; }
    }

    public class DatabaseTableColumn
    {
        public DatabaseTableColumn(string name, DatabaseTableColumnTypes type, int size)
        {
            Name = name;
            Type = type;
            Size = size;
        }

        public string Name { get; }
        public DatabaseTableColumnTypes Type { get; }
        public int Size { get; set; }
    }

    /// <summary>
    /// The columns of a table, read from the database on first use. A column asked for that the
    /// table lacks is added to it.
    /// </summary>
    public class DatabaseTableColumns
    {
        /// <summary>
        /// Logs each column this process adds.
        /// </summary>
        public static bool NotifyOnColumnCreates { get; set; } = true;

        /// <summary>
        /// Width of text columns created without a known value, and the minimum width
        /// Ensure(ColumnValues) gives.
        /// </summary>
        private const int TextSize = 255;
        /// <summary>
        /// Values longer than this become Memo columns instead of Text.
        /// </summary>
        private const int LongestText = 4000;

        public DatabaseTableColumns(DatabaseTable table)
        {
            Table = table;
            // The true argument makes the Lazy thread-safe, so concurrent first reads of All run
            // AllGetter once.
            _All = new Lazy<ConcurrentDictionary<string, DatabaseTableColumn>>(AllGetter, true);
        }

        public DatabaseTable Table { get; }

        private Lazy<ConcurrentDictionary<string, DatabaseTableColumn>> _All { get; }
        public ConcurrentDictionary<string, DatabaseTableColumn> All => _All.Value;

        private ConcurrentDictionary<string, DatabaseTableColumn> AllGetter()
        {
            // Case-insensitive keys let a lookup of "Name" find a column the database reports as
            // "NAME".
            var result = new ConcurrentDictionary<string, DatabaseTableColumn>(StringComparer.OrdinalIgnoreCase);
            foreach (var data in Table.Database.TableDataFor(Table.Name).Columns)
            {
                result[data.Name] = new DatabaseTableColumn(data.Name, data.Type, data.Size);
            }
            return result;
        }

        public bool Ensure(string[] columns, out string errorMessage)
        {
            foreach (var column in columns)
            {
                // Stops at the first column that cannot be found or created; columns handled
                // before it stay created.
                if (!GetOrCreate(column, DatabaseTableColumnTypes.Text, TextSize, out _, out errorMessage))
                    return false;
            }
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Adds the missing columns, as text wide enough for their value, or as memo past 4000
        /// characters.
        /// </summary>
        public bool Ensure(ColumnValues values, out string errorMessage)
        {
            foreach (var value in values)
            {
                // A null value counts as length 0 and so yields a Text column of TextSize.
                var length = value.Value?.Length ?? 0;
                var type = length > LongestText ? DatabaseTableColumnTypes.Memo : DatabaseTableColumnTypes.Text;
                // Example: a 10-character value gives Text of size 255, a 300-character value Text
                // of size 300, and a 5000-character value Memo with size 5000.
                if (!GetOrCreate(value.Key, type, Math.Max(TextSize, length), out _, out errorMessage))
                    return false;
            }
            errorMessage = null;
            return true;
        }

        public bool GetOrCreate(string name, out DatabaseTableColumn column, out string errorMessage)
        {
            return GetOrCreate(name, DatabaseTableColumnTypes.Text, TextSize, out column, out errorMessage);
        }

        private bool GetOrCreate(string name, DatabaseTableColumnTypes type, int size, out DatabaseTableColumn column, out string errorMessage)
        {
            // Lock-free path for columns already cached.
            if (All.TryGetValue(name, out column))
            {
                errorMessage = null;
                return true;
            }
            lock (this)
            {
                // Checked again under the lock because another thread may have added the column
                // while this one waited.
                if (All.TryGetValue(name, out column))
                {
                    errorMessage = null;
                    return true;
                }
                if (!Table.Database.Execute(Table.Database.AlterTableAddFieldStatement(Table.Name, name, type, size), out errorMessage))
                {
                    // Another writer (such as the async layer) may have added the column since the
                    // columns were read.
                    var data = Table.Database.TableDataFor(Table.Name).Columns.FirstOrDefault(c => c.Name.IsSameAs(name));
                    if (data != null)
                    {
                        // Cached under the name the database reports, with its real type and size
                        // rather than the requested ones.
                        column = All[data.Name] = new DatabaseTableColumn(data.Name, data.Type, data.Size);
                        errorMessage = null;
                        return true;
                    }
                    // errorMessage still holds the Execute failure here and is wrapped with the
                    // table and column name.
                    errorMessage = $"[{Table.Name}.{name}] could not add column because {errorMessage}";
                    return false;
                }
                // Cached with the requested type and size, without reading the table again.
                column = All[name] = new DatabaseTableColumn(name, type, size);
                if (NotifyOnColumnCreates)
                {
                    Table.Database.Log($"[{Table.Name}] added column {name}");
                }
                return true;
            }
        }
    } // DatabaseTableColumns
} // Selmelio.Database

using Selmelio.Core;
namespace Selmelio.Database.SqlStatements
{
    /// <summary>
    /// A select the database turns into its own SQL text.
    /// </summary>
    public class Select
    {
        public Select(string table)
        {
            Table = table;
        }

        public Select(DatabaseTable table) : this(table.Name)
        {
        }

        public string Table { get; }
        public string Columns { get; set; } = "*";
        public string Where { get; set; }
        public string OrderBy { get; set; }
        public int Limit { get; set; }
    } // Select

    /// <summary>
    /// An insert of one row. IsIdentityInsertOn keeps the given id instead of a new one.
    /// </summary>
    public class Insert
    {
        public Insert(DatabaseTable table, Dictionary<string, string> values)
        {
            Table = table;
            Values = new ColumnValues(table, values);
        }

        public DatabaseTable Table { get; }
        public bool IsIdentityInsertOn { get; set; }
        public ColumnValues Values { get; }
    } // Insert

    public class CreateIndex
    {
        public CreateIndex()
        {
        }

        public CreateIndex(string name, DatabaseTable table, params string[] columns)
        {
            Name = name;
            Table = table.Name;
            Columns = columns;
        }

        public string Name { get; set; }
        public string Table { get; set; }
        public IEnumerable<string> Columns { get; set; }
    } // CreateIndex
} // Selmelio.Database.SqlStatements

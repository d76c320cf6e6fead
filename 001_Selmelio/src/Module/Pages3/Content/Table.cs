/*
 * Holds a table of items ready for rendering. The constructor copies the columns into a list and
 * builds one row per item from that list. Attributes, Footer and Settings carry extra markup,
 * footer rows and data-table options, and searching is off by default.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Content
{
    public class Table<T> : Selmelio.Core.iSerializable  where T : class
    {
    

        public class ColumnLink
        {
            public ColumnLink()
			{

			}
            public Button Button { get; set; }
        }

        public Table()
        {
        }
        public Table(IEnumerable<Column<T>> columns, IEnumerable<T> items)
        {
            Columns = columns.ToList();
            // Passing the Columns list rather than the incoming sequence builds every row from the
            // same copied list.
            Rows = items.Select(i => new Row<T>( Columns , i)).ToList();
        }

        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

        public List<Row<T>> Rows { get; set; }


        public List<Column<T>> Columns { get; set; }

        public List<Row<T>> Footer { get; set; }

        public DataTableOptions Settings { get; set; } = new DataTableOptions() { Searching = false};
		public Table<T> AddClass(string className)
		{
            // Classes build up space-separated: AddClass("a") then AddClass("b") gives "a b".
            // Returning this lets calls chain.
            if (Attributes.TryGetValue("class", out var original))
            {
				Attributes["class"] = original + " " + className;
			}
            else
			{
				Attributes["class"] = className;
			}
            return this;
		}
    }
}

/*
 * Builds one table row from an item: each valid column turns the item into a cell, and a column
 * that returns null adds nothing, so a row can hold fewer cells than the table has columns.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Content
{
    public class Row<T> : Selmelio.Core.iSerializable  where T : class
    {
        public Row()
        {
        }
        public Row(IEnumerable<Column<T>> columns , T item)
        {
            // Item must be set before GetCells runs, because each column converts Item.
            Item = item;
            Cells = GetCells(columns);
        }
    
        public T Item { get; set; }
        public Cell<T>[] Cells { get; set; }

        private Cell<T>[] GetCells(IEnumerable<Column<T>> columns)
        {
            var list = new List<Cell<T>>();
            foreach (var column in columns.Where(i => i.IsValid()))
            {
                var cell = column.ToCell(Item);

                if(cell != null)
                   list.Add(cell);
            }

            return list.ToArray();
        }
    }
}

/*
 * Renders one editable grid cell as a text input holding the value the grid's ValueGetter gives
 * for this column's X item and this row's Y item.
 */
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public class GridRowCell<TRequest, TX, TY>
        where TRequest : class, iWebsiteRequest
        where TX : class, iOfItem
        where TY : class, iOfItem
    {
        private GridRow<TRequest, TX, TY> Row { get; }
        private GridColumn<TRequest, TX, TY> Column { get; }

        public GridRowCell(GridRow<TRequest, TX, TY> row, GridColumn<TRequest, TX, TY> column)
        {
            Row = row;
            Column = column;
        }

        public StringBuilder ToHtml()
        {
            var builder = new StringBuilder("<td>");
            // The input is keyed by the row item's spid and id, and the extra x variable carries
            // the column item's Id, which Grid.Update reads back with QInt to find the column.
            builder.Append(
                TextInput<TRequest>.GetTextInput(
                    Row.Item.GetSpid(), 
                    Row.Item.Id, 
                    Row.Table.ValueFor(Column.Item, Row.Item), 
                    string.Empty,
                    vars: new Dictionary<string, string> { { "x", Column.Item.Id.ToString() } }
                )
            );
            return builder.Append("</td>");
        }
    }
}

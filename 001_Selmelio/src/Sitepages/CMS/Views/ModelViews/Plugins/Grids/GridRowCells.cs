/*
 * Holds the cells of one GridRow, one per grid column, built lazily from Row.Table.Columns.All so
 * they follow the header order.
 */
using Selmelio.Core;
using Selmelio.Module;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public class GridRowCells<TRequest, TX, TY>
        where TRequest : class, iWebsiteRequest
        where TX : class, iOfItem
        where TY : class, iOfItem
    {
        private GridRow<TRequest, TX, TY> Row { get; }

        public GridRowCells(GridRow<TRequest, TX, TY> row)
        {
            Row = row;
            _All = this.GetLazy(AllGetter);
        }

        private Lazy<List<GridRowCell<TRequest, TX, TY>>> _All { get; }

        public List<GridRowCell<TRequest, TX, TY>> All => _All.Value;

        private List<GridRowCell<TRequest, TX, TY>> AllGetter()
        {
            return Row.Table.Columns.All.Select(col => new GridRowCell<TRequest, TX, TY>(Row, col)).ToList();
        }

        /// <summary>
        /// Concatenates the cells' td markup with no wrapper; GridRow adds the tr and the name cell
        /// around it.
        /// </summary>
        public StringBuilder ToHtml()
        {
            var builder = new StringBuilder();

            foreach (var col in All)
            {
                builder.Append(col.ToHtml());
            }

            return builder;
        }
    }
}

/*
 * Builds the header of a Grid: one GridColumn per X item, created lazily on first access to All
 * and rendered as a single thead row.
 */
using Selmelio.Core;
using Selmelio.Module;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public class GridColumns<TRequest, TX, TY>
        where TRequest : class, iWebsiteRequest
        where TX : class, iOfItem
        where TY : class, iOfItem
    {
        public Grid<TRequest, TX, TY> Table { get; }

        public GridColumns(Grid<TRequest, TX, TY> table)
        {
            Table = table;
            _All = this.GetLazy(AllGetter);
        }

        private Lazy<List<GridColumn<TRequest, TX, TY>>> _All { get; }

        public List<GridColumn<TRequest, TX, TY>> All => _All.Value;

        /// <summary>
        /// Keeps the order of Table.XItems; GridRowCells builds its cells from this same list, so
        /// cells line up with their headers.
        /// </summary>
        private List<GridColumn<TRequest, TX, TY>> AllGetter()
        {
            var all = new List<GridColumn<TRequest, TX, TY>>();
            foreach (var item in Table.XItems)
            {
                all.Add(new GridColumn<TRequest, TX, TY>(Table, item));
            }
            return all;
        }

        public StringBuilder ToHtml()
        {
            // The leading blank th sits above the column of row names that GridRow writes first.
            var builder = new StringBuilder("<thead><tr><th>&nbsp;</th>");

            foreach (var col in All)
            {
                builder.Append(col.ToHtml());
            }

            return builder.Append("</tr></thead>");
        }
    }
}

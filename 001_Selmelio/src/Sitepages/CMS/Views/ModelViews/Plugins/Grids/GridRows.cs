/*
 * Builds one GridRow per Y item on first access to All and renders them in pages capped at
 * Maximum.
 */
using Selmelio.Core;
using Selmelio.Module;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public class GridRows<TRequest, TX, TY>
        where TRequest : class, iWebsiteRequest
        where TX : class, iOfItem
        where TY : class, iOfItem
    {
        public Grid<TRequest, TX, TY> Table { get; }

        public GridRows(Grid<TRequest, TX, TY> table)
        {
            Table = table;
            _All = this.GetLazy(AllGetter);
        }

        private Lazy<List<GridRow<TRequest, TX, TY>>> _All { get; }

        public List<GridRow<TRequest, TX, TY>> All => _All.Value;

        private List<GridRow<TRequest, TX, TY>> AllGetter()
        {
            return Table.YItems.Select(item => new GridRow<TRequest, TX, TY>(Table, item)).ToList();
        }

        public StringBuilder ToHtml()
        {
            return ToHtml(All);
        }

        /// <summary>
        /// Skips, then takes a page: with skip 400 and Maximum 200, rows 401 to 600 are rendered.
        /// </summary>
        public StringBuilder ToHtml(int skip)
        {
            return ToHtml(All.Skip(skip).Take(Maximum));
        }

        /// <summary>
        /// Every overload ends here, so no call renders more than Maximum rows; ToHtml() gives only
        /// the first 200 by default.
        /// </summary>
        public StringBuilder ToHtml(IEnumerable<GridRow<TRequest, TX, TY>> items)
        {
            var builder = new StringBuilder();

            foreach (var row in items.Take(Maximum))
            {
                builder.Append(row.ToHtml());
            }

            return builder;
        }

        /// <summary>
        /// Static in a generic class, so each combination of type arguments has its own value; Grid
        /// uses it for paging and for the overflow notice.
        /// </summary>
        public static int Maximum { get; set; } = 200;
    }
}

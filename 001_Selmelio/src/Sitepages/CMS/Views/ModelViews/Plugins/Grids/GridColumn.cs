/*
 * Models one header column of a Grid, tied to a single X item, and renders it as a th cell.
 */
using Selmelio.Core;
using Selmelio.Module;
using System.Net;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public class GridColumn<TRequest, TX, TY>
        where TRequest : class, iWebsiteRequest
        where TX : class, iOfItem
        where TY : class, iOfItem
    {
        public Grid<TRequest, TX, TY> Table { get; }

        public Instance<TRequest> Instance => Table.Tab.Instance;

        public TX Item { get; }

        #region Constructor

        public GridColumn(Grid<TRequest, TX, TY> table, TX item)
        {
            Table = table;
            Item = item;
        }

        #endregion Constructor

        /// <summary>
        /// The X item's name is HTML-encoded so markup in names shows as text.
        /// </summary>
        public StringBuilder ToHtml()
        {
            return new StringBuilder("<th>" + WebUtility.HtmlEncode(Item.Name) + "</th>");
        }
    }
}

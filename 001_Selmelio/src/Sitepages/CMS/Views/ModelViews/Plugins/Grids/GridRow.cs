/*
 * Renders one Grid row for a Y item: a tr tagged with the item's spid and id, a name cell, then
 * one cell per column.
 */
using Selmelio.Core;
using Selmelio.Module;
using System.Net;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public class GridRow<TRequest, TX, TY>
        where TRequest : class, iWebsiteRequest
        where TX : class, iOfItem
        where TY : class, iOfItem
    {
        public Grid<TRequest, TX, TY> Table { get; }

        public TY Item { get; }

        public GridRow(Grid<TRequest, TX, TY> table, TY item)
        {
            Table = table;
            Item = item;
            Cells = new GridRowCells<TRequest, TX, TY>(this);
        }

        public GridRowCells<TRequest, TX, TY> Cells { get; }

        public StringBuilder ToHtml()
        {
            // The data-spid and data-id attributes identify the row item to the client; its name
            // is HTML-encoded.
            return new StringBuilder("<tr data-spid=\"" + Item.GetSpid() + "\" data-id=\"" + Item.Id + "\"><td>" + WebUtility.HtmlEncode(Item.Name) + "</td>" + Cells.ToHtml() + "</tr>");
        }
    }
}

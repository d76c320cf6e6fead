/*
 * Adds table columns whose cells show HTML edit-button links to a linked database item or items.
 * Each method builds a Column whose cell function gets the linked item(s) from the row. It fills
 * an anchor template with the item's Id, the row's spid from the table's item configuration, and
 * HTML-encoded text. It then adds the column to columns.All and returns it so callers can
 * configure it further.
 */
using System.Net;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Extensions.DbItems
{
    public static class ModelViewTableExtensions
    {
        public static Column<SolriVanRequest, T> AddEditLink<T, TLinkItem>(this Columns<SolriVanRequest, T> columns, string label, Func<T, TLinkItem?> itemGetter)
            where T : class
            where TLinkItem : DbItem
        {
            // Passes the linked item's Name as the link text, so each cell shows the target's own
            // name instead of the column label.
            return columns.AddEditLink<T, TLinkItem>(label, itemGetter, (_, p) => p.Name);
        }

        public static Column<SolriVanRequest, T> AddEditLink<T, TLinkItem>(this Columns<SolriVanRequest, T> columns, string label, Func<T, TLinkItem?> itemGetter, Func<T, TLinkItem, string>? labelGetter = null)
            where T : class
            where TLinkItem : DbItem
        {
            var column = new Column<SolriVanRequest, T>(columns.Table.ItemConfiguration, label, item =>
            {
                var linkItem = itemGetter(item);
                // A row with no linked item gets an empty cell instead of an anchor with no
                // target.
                if (linkItem == null)
                {
                    return String.Empty;
                }

                // Without a label getter, every link shows the column label, e.g. a column
                // labelled "Owner" shows "Owner" in each row. Because this assigns to the captured
                // parameter, the fallback is set on the first call and kept for later rows.
                labelGetter ??= (i, s) => label;
                // Only the label text is HTML-encoded before it goes into the anchor.
                return "<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>"
                    .ReplacePlaceholders(new Dictionary<string, string>
                    {
                        {"id", linkItem.Id.ToString()},
                        {"spid", columns.Table.ItemConfiguration.GetSpid(item)},
                        {"isdownload", "false" },
                        {"text", WebUtility.HtmlEncode(labelGetter(item, linkItem)) }
                    });
            });
            // The column has to be added to All to appear in the table; returning it lets the
            // caller adjust it further.
            columns.All.Add(column);
            return column;
        }


        public static Column<SolriVanRequest, T> AddEditLinks<T, TLinkItem>(this Columns<SolriVanRequest, T> columns, string label, Func<T, TLinkItem[]?> itemsGetter, Func<T, TLinkItem, string> labelGetter)
            where T : class
            where TLinkItem : DbItem
        {
            var column = new Column<SolriVanRequest, T>(columns.Table.ItemConfiguration, label, item =>
            {
                var linkItems = itemsGetter(item);
                // A null array gives an empty cell, the same as the single-item version does for a
                // null item.
                if (linkItems == null)
                {
                    return String.Empty;
                }

                var links = new List<string>();
                foreach (var linkItem in linkItems)
                {
                    links.Add("<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>"
                        .ReplacePlaceholders(new Dictionary<string, string>
                        {
                        {"id", linkItem.Id.ToString()},
                        {"spid", columns.Table.ItemConfiguration.GetSpid(item)},
                        {"isdownload", "false" },
                        {"text", WebUtility.HtmlEncode(labelGetter(item, linkItem)) }
                        }));
                }

                // Stacks the links one per line, e.g. two items give an anchor, a <br />, then
                // another anchor.
                return links.Join("<br />");
            });
            columns.All.Add(column);
            return column;
        }
    }
}

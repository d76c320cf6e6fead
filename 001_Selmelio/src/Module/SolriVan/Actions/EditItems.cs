/*
 * Renders one edit link per linked item of a parent row. The sealed ToHtml asks GetItems for the
 * items, formats each through the overridable three-argument ToHtml, and joins the pieces with
 * "<br />". Invoke is sealed to return false, so requests to this action never succeed on the
 * server.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.SolriVan.Actions
{
    public abstract class EditItems<T, TLinkItem> : PluginViewAction<T>
        where T : class, iItem
        where TLinkItem : OfItem
    {
        public EditItems(PluginView view) : base(view)
        {
            this.ButtonTemplate = "<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>";
        }

        public sealed override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => (InstanceRequest<SolriVanRequest> req) => false;

        public abstract TLinkItem[] GetItems(T item);

        public abstract string GetText(T parent, TLinkItem item);

        public sealed override string ToHtml(string itemTemplate, T parent)
        {
            List<string> rows = new List<string>();
            // Links keep the order GetItems returns; for two linked items the output is the first
            // link, "<br />", then the second.
            foreach (var linkItem in GetItems(parent))
            {
                rows.Add(ToHtml(itemTemplate, parent, linkItem));
            }
            return rows.Join("<br />");
        }

        /// <summary>
        /// Overriders may change the markup for each item; isdownload is always "false" for these
        /// links.
        /// </summary>
        public virtual string ToHtml(string template, T parent, TLinkItem item)
        {
            return template.ReplacePlaceholders(new Dictionary<string, string>
            {
                { "id", item.Id.ToString() },
                { "name", item.Name },
                { "spid", item.GetSpid() },
                { "isdownload", "false" },
                { "text", GetText(parent, item) }
            });
        }

    }
}

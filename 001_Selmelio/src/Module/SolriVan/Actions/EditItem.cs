/*
 * Renders, for a parent row, a single edit link to one linked item. Subclasses choose the item
 * through GetItem and its link text through GetText, and ToHtml fills the button template's
 * placeholders from the item's id, name and spid. Invoke is sealed to return false, so a request
 * sent to this action never succeeds on the server.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.SolriVan.Actions
{
    public abstract class EditItem<T, TLinkItem> : PluginViewAction<T>
        where T : class, iItem
        where TLinkItem : OfItem
    {
        public EditItem(PluginView view) : base(view)
        {
            this.ButtonTemplate = "<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>";
        }

        public sealed override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => (InstanceRequest<SolriVanRequest> req) => false;

        public abstract bool GetItem(T item, out TLinkItem linkItem);

        public abstract string GetText(T parent, TLinkItem item);

        public override string ToHtml(string template, T parent)
        {
            // When GetItem finds no linked item the cell renders empty rather than a link.
            if (!GetItem(parent, out TLinkItem linkItem))
            {
                return string.Empty;
            }
            return template.ReplacePlaceholders(new Dictionary<string, string>
            {
                { "id", linkItem.Id.ToString() },
                { "name", linkItem.Name },
                { "spid", linkItem.GetSpid() },
                { "isdownload", "false" },
                { "text", GetText(parent, linkItem) }
            });
        }
    }
}

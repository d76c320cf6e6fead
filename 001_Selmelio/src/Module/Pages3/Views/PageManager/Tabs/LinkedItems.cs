/*
 * Tab on a page's editor that lists the items linked to that page, showing each item's Spid and Id
 * with an edit button. The page is fixed when the tab is constructed and read inside the row
 * lambda.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.Pages3.Views.PageManager.Tabs
{
    /////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class LinkedItems : PluginViewObjectTab<PageLinkedItem>
    {
        public const string NAME = "LinkedItems";
        public const string LABEL = "Linked Items";

        private Page Page { get; }
        /// <summary>
        /// Unlike the other page tabs, this one derives from PluginViewObjectTab and passes
        /// PageLinkedItem.Configuration instead of casting the instance.
        /// </summary>
        public LinkedItems(Instance req, Page page) : base(req, NAME, LABEL, Selmelio.Module.Pages3.PageLinkedItem.Configuration)
        {
            Page = page;
            Icon = "chain";
        }

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            var table = AddTable(() => Page.LinkedItems.All.Values);
            table.Columns.Add("Type", (i) => i.Spid);
            table.Columns.Add("Id", i => i.Id);
            // The edit target comes from each row's own Spid and Id, so the target differs from
            // row to row.
            table.Columns.AddEditButton("Edit", i => i.Spid, (i) => i.Id);
        }
    }
}

/*
 * Tab listing the search terms attached to one page in their Ordered sequence, with edit, delete
 * and toggle buttons and with sorting enabled. The rows and sorting use Page.SearchTerms, while
 * the toggle uses API.Pages.SearchTerms, reached through Page.API.
 */
using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.Pages3.Views.PageManager.Tabs
{
/////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class SearchTerms : PluginViewTab<PageSearchTerm>
    {
        public const string NAME = "SearchTerms";
        public const string LABEL = "Search Terms";

        private Page Page { get; }

        public SearchTerms(Instance req, Page page) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Page = page;
            Icon = "search";
        }

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            var table = AddTable(() => Page.SearchTerms.Ordered);
            table.Columns.Add("Search Term", i => i.Name);
            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();
            // The collection is reached through Page.API because this tab declares no API property
            // of its own.
            table.Columns.AddToggleButton(() => Page.API.Pages.SearchTerms);

            table.EnableSorting(Page.SearchTerms);
        }
    }
}

/*
 * Tab showing the layout sections of one page as a sortable table with toggle, icon, title, type,
 * edit and delete columns. Rows and sorting use the page's own PageSections, while the toggle is
 * bound to the API.Pages.Sections collection.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.Pages3.Views.PageManager.Tabs
{
    /////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class PageSections : PluginViewTab<PageSection>
    {
        public const string NAME = "containers";
        public const string LABEL = "Page Layout (beta)";

        private Page Page { get; }

        public PageSections(Instance req, Page page) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Page = page;

            Icon = "th";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            var table = AddTable(() => Page.PageSections.Ordered);
            table.Columns.AddToggleButton(() => API.Pages.Sections);

            table.Columns.AddImageColumn(" ", (s) => s.Icon());
            // Builds HTML for each row: DisplayName Hero with SubTitle Intro gives
            // <strong>Hero</strong><br/>Intro.
            table.Columns.Add("Title", (s) => "<strong>" + s.DisplayName + "</strong><br/>" + s.SubTitle);
            table.Columns.Add("Type", (s) => s.Section);

            // Every row's edit target uses the fixed key pages-section with the row's Id, whatever
            // the section's Type is.
            table.Columns.AddEditButton("Edit", (s) => "pages-section", (s) => s.Id);
            table.Columns.AddDeleteButton();

            table.EnableSorting(Page.PageSections);
        }
    }
}

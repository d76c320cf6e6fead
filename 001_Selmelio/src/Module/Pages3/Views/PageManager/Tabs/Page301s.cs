/*
 * Tab listing the 301 redirects stored on one page, showing each redirect's source in a Redirect
 * From column with edit and delete buttons. The Page passed to the constructor is kept, and its
 * Page301s collection is read through the table's lambda.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.Pages3.Views.PageManager.Tabs
{
/////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class Page301s : PluginViewTab<Page301>
    {
        public const string NAME = "301s";
        public const string LABEL = "301 Redirects (beta)";

        private Page Page { get; }

        public Page301s(Instance req, Page page) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Page = page;

            Icon = "arrows-alt";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            // Rows come from the Ordered sequence of this page's own redirects.
            var table = AddTable(() => Page.Page301s.Ordered);
            table.Columns.Add("Redirect From", i => i.Name);

            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();
        }
    }
}

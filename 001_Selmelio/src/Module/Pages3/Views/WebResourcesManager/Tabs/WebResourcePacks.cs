/*
 * Tab listing every web resource pack in ListOrder order. Each pack gets an edit link and a toggle
 * for whether it is included in the compile, and sorting is backed by the same pack collection.
 */
namespace Selmelio.Module.Pages3.Views.WebResourcesManager.Tabs
{
    using System.Linq;
    using Selmelio.Module.SolriVan;
    using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

    public class WebResourcePacks : PluginViewTab<WebResourcePack>
    {
        public new const string NAME = "WebResourcePacks";
        public new const string LABEL = "Web Resource Packs";

        public WebResourcePacks(Instance req) : base(req, NAME, LABEL) { Icon = "resistance";}

        private API API => WEBSITE.PagesAPI();

        public override void Configure()
        {
            // Passed as a lambda, so the pack list is read when the table calls it, not at
            // Configure time.
            var table = AddTable(() => { return API.WebResourcePacks.All.Values.OrderBy(d => d.ListOrder); });

            table.Columns.AddEditLink("Web Resource Pack", i => i.Name);

            table.Columns.AddToggleButton("Include in Compile?", () => { return API.WebResourcePacks; });

            table.EnableSorting(API.WebResourcePacks);
        }
    }
}

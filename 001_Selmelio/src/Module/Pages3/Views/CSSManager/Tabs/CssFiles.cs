/*
 * Tab listing uploaded CSS files ordered by ListOrder, each with a download link built from its
 * FileUrl and with edit, delete and toggle buttons. Both the toggle and the sorting use the same
 * API.CSSFiles collection that supplies the rows.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.CSSManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.CSSManager.Tabs
{
    /////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class CssFiles : PluginViewTab<CSSFile>
    {
        public const string NAME = "CssFiles";
        public const string LABEL = "CSS Files";

        public CssFiles(Instance req) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Icon = "css3";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            // ListOrder is ascending, so files with ListOrder 2, 0, 1 appear as 0, 1, 2.
            var table = AddTable(() => API.CSSFiles.All.Values.OrderBy(d => d.ListOrder));
            table.Columns.Add("Description", (i) => i.Name);
            table.Columns.AddExternalLinkButton("Download", (i) => i.FileUrl);
            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();
            table.Columns.AddToggleButton(() => API.CSSFiles);

            // Sorting is enabled on the collection the rows are read from, so the displayed order
            // and the sortable collection refer to the same files.
            table.EnableSorting(API.CSSFiles);
        }
    }
}

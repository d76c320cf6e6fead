/*
 * Tab listing Javascript files ordered by ListOrder, with a download link from each file's FileUrl
 * plus edit, delete and toggle buttons. It mirrors the CSS files tab, with the toggle and sorting
 * both bound to API.JavascriptFiles, the collection the rows are read from.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.JavascriptManager.Tabs
{
    /////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class JavascriptFiles : PluginViewTab<JavascriptFile>
    {
        public const string NAME = "JavascriptFiles";
        public const string LABEL = "Javascript Files";

        public JavascriptFiles(Instance req) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Icon = "jsfiddle";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            // The lambda is evaluated when the table calls it, so records created by
            // UploadJavascriptFile appear the next time the rows are read.
            var table = AddTable(() => API.JavascriptFiles.All.Values.OrderBy(d => d.ListOrder));
            table.Columns.Add("Description", (i) => i.Name);
            table.Columns.AddExternalLinkButton("Download", (i) => i.FileUrl);
            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();
            table.Columns.AddToggleButton(() => API.JavascriptFiles);

            table.EnableSorting(API.JavascriptFiles);
        }
    }
}

/*
 * Tab listing the Javascript compilers alphabetically by Name, each with an edit link on its name
 * and the SetCompilerAsDefault action as a column. That action's ToHtml decides for each row
 * whether a check mark or the action control appears.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.JavascriptManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.JavascriptManager.Tabs
{
    /////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class Compilers : PluginViewTab<JavascriptCompiler>
    {
        public const string NAME = "Compilers";
        public const string LABEL = "Compilers";

        public Compilers(Instance req) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Icon = "code-fork";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            API.JavascriptCompilers.GetDefault(out var defaultCompiler);

            // Ordering is by Name, so compilers named c, a, b appear as a, b, c.
            var table = AddTable(() => API.JavascriptCompilers.All.Values.OrderBy(d => d.Name));
            table.Columns.AddEditLink("Compiler", (i) => i.Name);
            // The action is passed by its type, not as an instance.
            table.Columns.AddAction(typeof(SetCompilerAsDefault));
        }
    }
}

/*
 * Tab listing custom CSS entries in a table sorted by Id, with edit, delete and toggle buttons.
 * Configure builds the table from a lambda over API.CustomCssEntries, so the entries are read when
 * the table calls it rather than when Configure runs.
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
    public class CSSEntries : PluginViewTab<CustomCss>
    {
        public const string NAME = "CSSEntries";
        public const string LABEL = "CSS Entries";

        public CSSEntries(Instance req) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Icon = "css3";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            // OrderBy sorts ascending by Id, so entries with Ids 3, 1, 2 appear as 1, 2, 3.
            var table = AddTable(() => API.CustomCssEntries.All.Values.OrderBy(d => d.Id));
            {
                table.Columns.Add("Id", (i) => i.Id);
                table.Columns.Add("Description", (i) => i.Name);
                table.Columns.AddEditButton();
                table.Columns.AddDeleteButton();
                // The toggle receives a lambda that returns the whole CustomCssEntries collection,
                // not a value from the row.
                table.Columns.AddToggleButton(() => API.CustomCssEntries);
            }
        }
    }
}

/*
 * Tab listing font styles with their HTML element name, font family and size, plus edit and delete
 * buttons. The rows are read through a lambda over API.FontStyles, so the query runs when the
 * table calls it.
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
    public class FontStyles : PluginViewTab<FontStyle>
    {
        public const string NAME = "fontstyles";
        public const string LABEL = "Font Styles";

        public FontStyles(Instance req) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Icon = "font";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();


        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            // Sorting is descending by Size, so the largest style comes first: sizes 12, 32, 18
            // are listed as 32, 18, 12.
            var table = AddTable(() => API.FontStyles.All.Values.OrderByDescending(f => f.Size));

            table.Columns.Add("Style", i => i.HtmlName);
            table.Columns.Add("Font", i => i.FontFamily);
            table.Columns.Add("Size", i => i.Size);

            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();
        }
    }
}

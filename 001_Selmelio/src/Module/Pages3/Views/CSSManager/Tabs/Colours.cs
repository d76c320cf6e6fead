/*
 * Tab listing site colours with Id and name columns plus edit and delete buttons. Unlike the other
 * CSS tabs it has no toggle and applies no ordering, so rows follow the enumeration order of
 * SiteColours.All.Values.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.CSSManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.Pages3.Views.CSSManager.Tabs
{
    /////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class Colours : PluginViewTab<SiteColour>
    {
        public const string NAME = "colours";
        public const string LABEL = "Colours";

        public Colours(Instance req) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Icon = "paint-brush";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            var table = AddTable(() => API.SiteColours.All.Values);
            {
                // Id is converted to a string here, while the CSS entries tab passes its Id
                // unconverted.
                table.Columns.Add("Id", (i) => i.Id.ToString());
                // The column headed Color shows the colour's Name.
                table.Columns.Add("Color", (i) => i.Name);

                table.Columns.AddEditButton();
                table.Columns.AddDeleteButton();
            }
        }
    }
}

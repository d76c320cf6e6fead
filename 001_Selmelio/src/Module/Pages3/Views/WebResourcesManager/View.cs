/*
 * Registers the Web Resources Manager as a pages3 plugin view. AddTo puts its management button on
 * a slider section, and CreateInstance builds an Instance for each spid, id and field it is opened
 * with.
 */
namespace Selmelio.Module.Pages3.Views.WebResourcesManager
{
    using Selmelio.Module.SolriVan;
    using Selmelio.Sitepages.CMS;
    using Selmelio.Sitepages.CMS.Views.ModelViews;

    public class View : PluginView
    {
        public const string Name = "pages3-WebResourcesManager";

        public static void AddTo(SliderSection sliderSection)
        {
            sliderSection.Buttons.AddManagementButton("Web Resources Manager", Name, "pages3-webresourcepacks-label", "resistance");
        }

        public View(iWebsite website) : base(website) { }

        public override string Module => "pages3";
        public override string Section => Name;

        /// <summary>
        /// Nothing is set up at view level; the panel's title and tab are added in
        /// Instance.Configure.
        /// </summary>
        public override void Configure() { }

        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(this, spid, id, field);
        }
    }
}

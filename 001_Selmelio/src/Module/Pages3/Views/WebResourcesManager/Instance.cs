/*
 * Per-request instance of the Web Resources Manager view. Configure titles the panel and gives it
 * one tab, the list of web resource packs.
 */
namespace Selmelio.Module.Pages3.Views.WebResourcesManager
{
    using Selmelio.Module.SolriVan;
    using Selmelio.Module.Pages3.Views.WebResourcesManager.Tabs;

    public class Instance : PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) { }

        public override void Configure()
        {
            Title = "Web Resources Manager";
            Tabs.Add(new WebResourcePacks(this));
        }
    }
}

/*
 * Builds the per-request page of the instance configuration manager. The view creates one per
 * request, and Configure sets the title and adds two tabs: one for recorded exceptions and one for
 * installed plugins.
 */
using Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Tabs;
using Selmelio.Module.WebConfig;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.InstanceConfigurationManager
{
        public class Instance : PluginViewInstance
        {
                /// <summary>
                /// Looks up the web-config API again on each read instead of keeping a copy.
                /// </summary>
                private API API
                {
                        get
                        {
                                return WEBSITE.WebConfigAPI();
                        }
                }

                public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
                {
                }

                public override void Configure()
                {
                        this.Title = "Instance Configuration Manager";
                        Tabs.Add(new Exceptions(this));
                        Tabs.Add(new Tabs.Modules(this));
                }
        }
}

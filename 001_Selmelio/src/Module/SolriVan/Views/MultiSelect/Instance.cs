/*
 * Instance for the multi-select view; its Configure adds no title and no tabs.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.MultiSelect {
	public class Instance : PluginViewInstance {
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) {
		}
		public override void Configure() {
		}
	}
}

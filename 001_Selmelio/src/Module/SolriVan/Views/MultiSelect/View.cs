/*
 * Registers the argylefox-multi-select view, which is collapsible, has MaximumHeight set to 400
 * and registers no actions. For each request it creates the MultiSelect Instance.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.MultiSelect {
	public class View : PluginView {
		public const string AppName = "argylefox-multi-select";
		public View(iWebsite website) : base(website) {
			IsCollapsible= true;
			MaximumHeight= 400;
		}
		public override string Module => "argylefox";
		public override string Section => AppName;
		public override void Configure() {
		}
		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
	}

}

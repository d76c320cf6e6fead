/*
 * Registers the control panel manager view under module "argylefox" and section
 * "control-panel-manager". Configure adds the add-button action, and each request gets its own
 * Instance built from spid, id and field.
 */
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.ControlPanelManagerView {

	public class View : PluginView {

		public View(iWebsite website) : base(website) {
		}


		public override string Module => "argylefox";

		public override string Section => "control-panel-manager";



		public override void Configure() {

			AddAction(new Actions.AddButton(this));

		}


		/// <summary>
		/// The returned Instance then picks its slider section by AppId when it configures itself.
		/// </summary>
		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field) {
			return new Instance(this, spid, id, field);
		}

	}

}

/*
 * Shows the datastore trees of the slider section named by AppId. Each row shows the datastore
 * name, and RootId under the Parent Id heading, and the table has delete and toggle buttons and
 * sorting. An unknown AppId leaves the tab without a table.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.ControlPanelManagerView.Tabs {
	public class Trees : PluginViewTab<SliderSectionsDatastore> {
		public new const string NAME = "Trees";
		public const string LABEL = "Trees";

		public Trees(Instance req) : base(req, NAME, LABEL) {
			Icon = "tree";
		}

		public override void Configure() {

			var section = WEBSITE.ArgyleFoxAPI().Sliders.Sections.Get(Instance.AppId);
			if(section == null) { return; }

			// The lambda captures the section found above, so every refill of the table reads that
			// same section's Ordered list.
			var table = AddTable(() => section.Datastores.Ordered);
			table.Columns.Add("Datastore", (i) => i.Spid);
			table.Columns.Add("Parent Id", (i) => i.RootId);
			table.Columns.AddDeleteButton();

			table.Columns.AddToggleButton(() => section.API.Sliders.Sections.Datastores);
			table.EnableSorting(section.Datastores);
		}

	}
}

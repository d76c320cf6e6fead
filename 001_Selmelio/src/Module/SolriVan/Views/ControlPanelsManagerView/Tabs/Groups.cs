/*
 * Lists all slider groups site-wide in a table of Id and name, with edit, delete and toggle
 * buttons and sortable rows. Each lambda fetches the API afresh through WEBSITE.ArgyleFoxAPI(), so
 * the tab keeps no reference of its own.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Microsoft.AspNetCore.Html;

namespace Selmelio.Module.SolriVan.Views.ControlPanelsManagerView.Tabs {
	public class Groups : PluginViewTab<SliderGroup> {
		public new const string NAME = "groups";
		public const string LABEL = "Sliders";

		public Groups(Instance req) : base(req, NAME, LABEL) { 
			Icon = "list-alt";

		}

		public override void Configure() {

			// Rows come from Groups.Ordered, and EnableSorting below works on the same Groups
			// collection.
			var table = AddTable(() => WEBSITE.ArgyleFoxAPI().Sliders.Groups.Ordered);
			table.Columns.Add("Id", (i) => i.Id);
			table.Columns.Add("Slider", (i) => i.Name);
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
			table.EnableSorting(WEBSITE.ArgyleFoxAPI().Sliders.Groups);
			table.Columns.AddToggleButton(() => WEBSITE.ArgyleFoxAPI().Sliders.Groups);
		}

	}
}

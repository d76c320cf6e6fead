/*
 * Shows one slider section's buttons as a table with Id, label, availability and icon columns,
 * plus delete and toggle controls and row sorting.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Microsoft.AspNetCore.Html;

namespace Selmelio.Module.SolriVan.Views.ControlPanelManagerView.Tabs {
	public class Buttons : PluginViewTab<SliderSectionsButton> {
		public new const string NAME = "buttons";
		public const string LABEL = "Buttons";

		public Buttons(PluginViewInstance req, SliderSection parent) : base(req, NAME, LABEL) {
			Icon = "bullseye";
			Parent = parent;
		}

		/// <summary>
		/// Parent is set once, in the constructor. The row source, the toggle and the sorting all
		/// read its Buttons, so the table always shows the section passed in by Instance.
		/// </summary>
		private SliderSection Parent { get; }

		public override void Configure() {

			// The rows are passed as a lambda rather than a list, so Ordered is read whenever the
			// table calls it.
			var table = AddTable(() => Parent.Buttons.Ordered);
			table.Columns.Add("Id", (i) => i.Id);
			table.Columns.Add("Label", (i) => i.Name);
			table.Columns.Add("Installed?", (i) => i.IsAvailable);
			table.Columns.AddIconColumn((b) => b.Icon);
			table.Columns.AddDeleteButton();
			
			table.Columns.AddToggleButton(()=>Parent.Buttons);
			table.EnableSorting(Parent.Buttons);
		}

	}
}

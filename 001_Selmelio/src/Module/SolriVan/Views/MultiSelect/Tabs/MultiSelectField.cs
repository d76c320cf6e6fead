/*
 * Tab named multiselectfield with the label Field and a toggle icon. Its Configure is empty, so it
 * adds no table or content.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.MultiSelect.Tabs {
	public class MultiSelectField : PluginViewTab {
		public const string NAME = "multiselectfield";
		public const string LABEL = "Field";

		/// <summary>
		/// Accepts any PluginViewInstance rather than the MultiSelect Instance.
		/// </summary>
		public MultiSelectField(PluginViewInstance req) : base(req, NAME, LABEL) {
			Icon= "toggle-on";
		}
		public override void Configure() {
		}
	}
}

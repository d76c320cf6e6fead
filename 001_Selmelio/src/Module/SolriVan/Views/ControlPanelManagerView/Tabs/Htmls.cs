/*
 * Lists the HTML entries of the slider section that matches the instance's AppId, sorted by Name,
 * with edit and delete buttons on each row. When no section matches, Configure returns before
 * adding a table, so the tab stays empty.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Linq;

namespace Selmelio.Module.SolriVan.Views.ControlPanelManagerView.Tabs {
	public class Htmls : PluginViewTab<SliderSectionsHtml> {
		public new const string NAME = "html";
		public const string LABEL = "Htmls";

		public Htmls(Instance req) : base(req, NAME, LABEL) {
			Icon = "html5";
		}


		public override void Configure() {

			var section = WEBSITE.ArgyleFoxAPI().Sliders.Sections.Get(Instance.AppId);
			if (section == null) { return; }

			var table = AddTable(() => section.Htmls.All.OrderBy(p=>p.Name));
			table.Columns.Add("Label", (i) => i.Name);
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
		}

	}
}

/*
 * Sets up the page for the slider section named by AppId, with the section's name as title, a
 * Buttons tab and security tabs. An unknown AppId leaves the page without a title and without
 * these tabs.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.ControlPanelManagerView {

	public class Instance : PluginViewInstance  {

		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) {

		}


		public override void Configure() {

			if (WEBSITE.ArgyleFoxAPI().Sliders.Sections.Get(AppId, out var section)) {
				Title = section.Name;
				SubTitles.Add("Control Panel Manager");
				Tabs.Add(new Tabs.Buttons(this, section));
				AddSecurityTabs(section);
			}

		}


	}

}

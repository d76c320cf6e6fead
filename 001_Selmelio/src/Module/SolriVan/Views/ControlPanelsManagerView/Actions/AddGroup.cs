/*
 * Creates a named slider group for the whole site, not for one section. Input asks for a single
 * name. OnRequest rejects an empty name, or one that matches an existing group by IsSameAs, then
 * creates the group. The response carries the new Id under the "system-slider-groups" key.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selmelio.Module.SolriVan.Views.ControlPanelsManagerView.Actions {
	public class AddGroup : PluginViewAction {

		public new const string ACTION = "AddGroup";

		public AddGroup(PluginView view) : base(view) {
			Icon = "plus";
			ContainsInput = true;
			RefreshAfter = true;
		}

		private ArgyleFox API => WEBSITE.ArgyleFoxAPI();

		public override string Name => ACTION;
		public override string Label => "Add Panel Group";



		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {


			string name = req.Q("name");
			if (name.IsEmpty()) {
				req.SetErrorMessage("You must enter a name.");
				return false;
			}

			// Groups.All is keyed, so its Values are scanned one by one and every existing group's
			// name is compared.
			var item = API.Sliders.Groups.All.Values.FirstOrDefault(g => g.Name.IsSameAs(name));
			if (item != null) {
				req.SetErrorMessage("A Panel Group with that name already exists.");
				return false;
			}


			item = API.Sliders.Groups.Create(new SliderGroup.Model() {
				Name = name
			});
			req.AddEditResponse("system-slider-groups", item.Id);
			return true;
		}


		/// <summary>
		/// The form's title is fixed text rather than Label, and its single "name" key is the one
		/// OnRequest reads.
		/// </summary>
		public override Input Input(InstanceRequest<ArgyleFoxRequest> req) {
			var w = new Input() {
				Title = "Create a Panel Group"
			};
			w.AddField("Name", InputFieldTypes.TEXT, "name");

			return w;
		}





	}

}

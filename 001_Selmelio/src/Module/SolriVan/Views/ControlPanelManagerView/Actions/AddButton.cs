/*
 * Adds a labelled button to one slider section, found by the request's AppId. Input builds a form
 * with name, action and icon fields, and fills the icon list from Icons.List. OnRequest, exposed
 * through Invoke, reads back those same keys, so the form's field keys and the query keys must
 * match. A request is rejected when the label is empty, when the action is empty, or when the
 * section already has a button with that label.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.Views.ControlPanelManagerView.Actions {

	public class AddButton : PluginViewAction{
		
		public new const string ACTION = "AddButton";

		public AddButton(PluginView view) : base(view) {
			Icon = "plus";
			ContainsInput = true;
			RefreshAfter = true;
		}
		private ArgyleFox API => WEBSITE.ArgyleFoxAPI();

		public override string Name => ACTION;
		public override string Label => "Add Button";

		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {


			// The section is looked up before any field is read, so an unknown AppId fails with
			// "Panel not found." whatever was submitted.
			if(!API.Sliders.Sections.Get(req.AppId, out var panel)) {
				req.SetErrorMessage("Panel not found.");
				return false;
			}

			string name = req.Q("name");
			string act = req.Q("action");
			// Unlike name and action, the icon is not checked before it is stored.
			string icon = req.Q("icon");
			if (name.IsEmpty()) {
				req.SetErrorMessage("You must enter a label.");
				return false;
			}
			if (act.IsEmpty()) {
				req.SetErrorMessage("You must enter an action");
				return false;
			}

			// Labels are compared with IsSameAs and only against this section's buttons, so the
			// same label may exist in another section.
			var item = panel.Buttons.All.FirstOrDefault(g => g.Name.IsSameAs(name));
			if(item != null) { 
				req.SetErrorMessage("A Button with that label already exists.");
				return false;
			}


			item = panel.Buttons.Create(new SliderSectionsButton.Model(panel) {
				Name = name,
				Action = act,
				Icon = icon
			});
			// The response carries the new button's Id under the "system-slider-sections-buttons"
			// key.
			req.AddEditResponse("system-slider-sections-buttons", item.Id);
			return true;
		}


		public override Input Input( InstanceRequest<ArgyleFoxRequest> req) {
			var w = new Input() {
				Title = Label
			};

			w.AddField("Name", InputFieldTypes.TEXT, "name");
			w.AddField("ArgyleFox Request Action", InputFieldTypes.TEXT, "action");

			var icon = w.AddField("Icon", InputFieldTypes.LIST, "icon");
			foreach (var i in Icons.List) {
				icon.AddOption(i, i);
			}



			return w;
		}





	}
}

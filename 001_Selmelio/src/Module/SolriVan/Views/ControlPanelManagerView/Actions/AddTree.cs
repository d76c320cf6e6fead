/*
 * Ties a slider section, found by the request's AppId, to a datastore chosen by name. Input lists
 * only website datastores whose names end in "-label", sorted by name. OnRequest reads the choice
 * from "datastore", rejects an empty choice or one the section already holds, and creates the
 * entry.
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
	public class AddTree : PluginViewAction{

		public new const string ACTION = "AddTree";

		public AddTree(PluginView view) : base(view) {
			Icon = "plus";
			ContainsInput = true;
			RefreshAfter = true;
		}
		private ArgyleFox API => WEBSITE.ArgyleFoxAPI();

		public override string Name => ACTION;
		public override string Label => "Add Tree";



		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {


			if(!API.Sliders.Sections.Get(req.AppId, out var panel)) {
				req.SetErrorMessage("Panel not found.");
				return false;
			}

			string spid = req.Q("datastore");
			if (spid.IsEmpty()) {
				req.SetErrorMessage("You must select a datastore.");
				return false;
			}



			// Compares each entry's Spid with the spid that was chosen.
			var item = panel.Datastores.All.FirstOrDefault(g => g.Spid.IsSameAs(spid));
			if(item != null) { 
				req.SetErrorMessage("A tree with that datastore already exists.");
				return false;
			}


			// A new entry starts with RootId -1, which the Trees tab shows in its Parent Id
			// column.
			item = panel.Datastores.Create(new SliderSectionsDatastore.Model(panel) {
				Spid = spid,
				RootId = -1
			});
			req.AddEditResponse("system-slider-sections-datastores", item.Id);
			return true;
		}


		public override Input Input( InstanceRequest<ArgyleFoxRequest> req) {
			var w = new Input() {
				Title = Label
			};

			var ds = w.AddField("Datastore", InputFieldTypes.LIST, "datastore");


			// The suffix filter decides what can be picked: "products-label" is listed, "products"
			// is not. Option text and value are both the datastore Name, so Spid stores that name.
			foreach(var d in WEBSITE.Datastores.All.Values.Where(d => d.Name.EndsWith("-label")).OrderBy(d => d.Name)) {
				ds.AddOption(d.Name, d.Name);
			}

			return w;
		}





	}
}

/*
 * Adds a user group through Groups.Create, passing a dictionary that holds only a "name" key. The
 * form has a single "Group Name" text field, and its key "name" is the one OnRequest reads.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Actions {

	public class AddGroup : PluginViewAction {

		public new const string ACTION = "add-group";

		public AddGroup(PluginView view) : base(view) {
			Icon = "plus";
			ContainsInput = true;
		}

		public override string Name => ACTION;
		public override string Label => "Group";


		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {

			var name = req.Q("name");

			// Create receives the values as string pairs; here that is just the submitted name.
			var d = new Dictionary<string, string>();
			d["name"] = name;
			WEBSITE.ArgyleFoxAPI().Groups.Create(d);
			return true;
		}


		public override Input Input( InstanceRequest<ArgyleFoxRequest> req) {
			var w = new Input();
			w.Title = "Add a User Group";
			var name = w.AddField("Group Name", InputFieldTypes.TEXT, "name");
			return w;
		}





	}
}

/*
 * Adds a role. The form asks for a name, and OnRequest rejects an empty one before passing the
 * name and an active flag to Roles.Create as a string dictionary.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Actions {

	public class AddRole : PluginViewAction {
		public new const string ACTION = "add-role";

		public AddRole(PluginView view) : base(view) {
			Icon = "user-plus";
			ContainsInput = true;
		}

		public override string Name => ACTION;
		public override string Label => "Role";


		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {

			var name = req.Q("name");
			if (name.IsEmpty()) {
				req.SetErrorMessage("No name was given.");
				return false;
			}

			var d = new Dictionary<string, string>();
			// Roles made here start active. The flag is the string "1" because every value in the
			// dictionary is a string.
			d["active"] = "1";
			d["name"] = name;
			WEBSITE.ArgyleFoxAPI().Roles.Create(d);
			return true;
		}


		public override Input Input( InstanceRequest<ArgyleFoxRequest> req) {
			var w = new Input();
			w.Title = "Add a new Role";
			w.AddField("Name", InputFieldTypes.TEXT, "name");
			return w;
		}





	}
}

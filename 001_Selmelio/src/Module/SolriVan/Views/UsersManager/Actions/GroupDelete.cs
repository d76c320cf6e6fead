/*
 * Deletes the user group whose Id comes with the request, in two steps. A missing group fails with
 * "group not found". If Groups.Delete refuses, its own error message is passed through.
 */
using System;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Actions {

	public class GroupDelete : PluginViewAction {

		public const string ACTION = "group-delete";

		public GroupDelete(PluginView view) : base(view) {
			Icon = "times";
			IsButton = false;
		}

		public override string Name => ACTION;
		public override string Label => "Delete Group";


		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {

			if (!WEBSITE.ArgyleFoxAPI().Groups.Get(req.Request.Id, out var role)) {
				req.SetErrorMessage("group not found");
				return false;
			}

			// Delete can refuse with a reason in err, so success is reported only when both the
			// lookup and the delete succeed.
			if(!WEBSITE.ArgyleFoxAPI().Groups.Delete(role, out string err)) {
				req.SetErrorMessage(err);
				return false;
			}

			return true;
		}



		
	}
}

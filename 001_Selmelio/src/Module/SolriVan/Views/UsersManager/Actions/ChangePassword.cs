/*
 * Changes the password of the user whose Id is in the request. Both the form and the submit look
 * the user up by req.Request.Id. The form comes from the user's own ChangePasswordInput. The
 * submit hands the whole request to user.ChangePassword, then shows its error message on failure
 * or a toast on success.
 */
using System;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Actions {

	public class ChangePassword : PluginViewAction { 
		public new const string ACTION = "change-password";

		public ChangePassword(PluginView view) : base(view) {
			Icon = "history";
			ContainsInput = true;
			IsButton = false;
		}

		public override string Name => ACTION;
		public override string Label => "Change Password";

		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {

			if (!WEBSITE.ArgyleFoxAPI().Users.Get(req.Request.Id, out var user)) {
				req.SetErrorMessage("User not found.");
				return false;
			}

			// The User object reads its own fields from the request and reports failures through
			// err, which is passed on unchanged.
			if (!user.ChangePassword(req.Request, out string err)) {
				req.SetErrorMessage(err);
				return false;
			}

			req.AddToastResponse("The password has been changed.");
			return true;
		}



		/// <summary>
		/// Returns null instead of a form when the Id matches no user.
		/// </summary>
		public override Input? Input(InstanceRequest<ArgyleFoxRequest> req) {
			
			if (!WEBSITE.ArgyleFoxAPI().Users.Get(req.Request.Id, out var user)) {
				return null;
			}

			return user.ChangePasswordInput();
		}





	}
}

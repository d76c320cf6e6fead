/*
 * Adds a change-password button to a user's page. Input builds the form for the user named by the
 * request's AppId. OnRequest, which Invoke returns, applies the change from the submitted request.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.UserManagerView.Actions
{
	public class ChangePassword : PluginViewAction
	{
		public const string ACTION = "change-password";
			
		public ChangePassword(PluginView view) : base(view) 
		{
			Icon = "history";
			ContainsInput = true;
			IsButton = true;
		}
		public override string Name { get { return ACTION; } }

		public override string Label { get { return "Change Password"; } } 
		
		public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke {get {return OnRequest;}}

		/// <summary>
		/// Returns false with a message in two cases: no user has that AppId, or the user's
		/// ChangePassword rejects the request, in which case its own error text is passed on. The
		/// toast appears only on success.
		/// </summary>
		private bool OnRequest(InstanceRequest<SolriVanRequest> req)
		{
			if (!WEBSITE.SolriVanAPI().Users.Get(req.AppId, out User? user))
			{
				req.SetErrorMessage("User not found.");
				return false;
			}

			if (!user.ChangePassword(req.Request, out string errMessage))
			{
				req.SetErrorMessage(errMessage);
				return false;
			}

			req.AddToastResponse("The password has been changed.");
				
			return true;
		}

		public override Input? Input(InstanceRequest<SolriVanRequest> req)
		{
			// A missing user gives a null input, so no form is built.
			if (!WEBSITE.SolriVanAPI().Users.Get(req.AppId, out User? user))
			{
				return null;
			}

			return user.ChangePasswordInput();
		}
	}
}

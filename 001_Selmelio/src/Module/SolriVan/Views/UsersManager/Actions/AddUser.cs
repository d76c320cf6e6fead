/*
 * Creates a site user from a form with first and last name, email, password, a login-right choice
 * and role checkboxes. OnRequest lowercases the email and requires it to be present. It requires a
 * trimmed password of a minimum length, and rejects an email that Users.Get already knows. It then
 * builds a User.Model with rights and roles and passes it to Users.Create. Every user gets the
 * built-in Users role, so the form leaves that role out of the checkboxes.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Actions {
	public class AddUser : PluginViewAction {

		public new const string ACTION = "add-user";

		public AddUser(PluginView view) : base(view) {
			Icon = "user-plus";
			ContainsInput = true;
		}

		public override string Name => ACTION;
		public override string Label => "User";

		
		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {

			// The email is lowercased before both the duplicate lookup and storage, so two entries
			// that differ only in case count as the same user.
			var email = req.Q("email").ToLowerInvariant();
			if (email.IsEmpty()) {
				req.SetErrorMessage("No email address was entered.");
				return false;
			}

			// The password is trimmed first, so leading and trailing spaces do not count toward
			// its length.
			var p = req.Q("password").Trim();
			if(p.Length < 6) {
				req.SetErrorMessage("The password does not meet complexity requirements.  It must be consist of at least 7 characters");
				return false;
			}

			if (WEBSITE.ArgyleFoxAPI().Users.Get(email, out _)) {
				req.SetErrorMessage("A user with that email address already exists.");
				return false;
			}

			// The checkbox values arrive as one comma-separated string of role Ids, taken from
			// r.Id in Input; for example, "3,7" becomes 3 and 7.
			var roles = req.Q("roles").Split(',').ToIntegerList();


			var m = new User.Model() {
				FirstName = req.Q("firstname"),
				LastName = req.Q("lastname"),
				Email = email,
				Password = p
			};


			// The list field sends "1" or "0", and only a value that ToBool turns true adds the
			// login right.
			if(req.Request.QInt("logintoargylefoxright").ToBool()) {
				m.Rights.Add(WEBSITE.ArgyleFoxAPI().Rights.LoginToArgyleFox);
			}


			
			m.Roles.Add(WEBSITE.ArgyleFoxAPI().Roles.Users);
			foreach (var i in roles) {

				// Ids that match no role are skipped without an error.
				if(WEBSITE.ArgyleFoxAPI().Roles.Get(i,out var role)) {
					m.Roles.Add(role);
				}

			}


			var user = WEBSITE.ArgyleFoxAPI().Users.Create(m);
			
			return true;
		}

		public override Input Input( InstanceRequest<ArgyleFoxRequest> req) {
			var w = new Input();
			w.Title = "Add a new User";
			w.AddField("First Name", InputFieldTypes.TEXT, "firstname");
			w.AddField("Last Name", InputFieldTypes.TEXT, "lastname");
			w.AddField("E-Mail Address", InputFieldTypes.TEXT, "email");
			w.AddField("Password", InputFieldTypes.TEXT, "password");

			var opts = w.AddField("Allow this user to Login to Argyle Fox?", InputFieldTypes.LIST, "logintoargylefoxright", "1");
			opts.AddOption("Yes", "1");
			opts.AddOption("No", "0");

			var roles = w.AddField("Assign Roles", InputFieldTypes.LIST_CHECKBOX, "roles");
			roles.IsRequired = false;
			// The Users role is filtered out here because OnRequest adds it to every new user.
			foreach(var r in WEBSITE.ArgyleFoxAPI().Roles.All.Values.Where(r => r != WEBSITE.ArgyleFoxAPI().Roles.Users).OrderBy(r => r.Name)) {
				roles.AddOption(r.Name, r.Id.ToString());
			}

			return w;
		}





	}
}

/*
 * Tab for one permission's users. It lists every user from the API sorted by name with their
 * email, and a toggle column bound to the permission's Users collection adds or removes each user.
 */
using System.Linq;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.PermissionsManager {

	public class Users : PluginViewTab<User> {
		public const string NAME = "users-assigned";
		public const string LABEL = "Assign Specific Users";
		Permission Permission { get; }
		public Users(PluginViewInstance req, Permission permission) : base(req, NAME, LABEL) {
			Icon= "user";
			Permission= permission;
		}

		public override void Configure() {
			var table= AddTable(() => APIExtensions.ArgyleFoxAPI(WEBSITE).Users.All.Values.OrderBy(p => p.Name));
			table.Columns.Add("User", u => u.Name);
			table.Columns.Add("Email", u => u.Email);
			// Toggles write straight into Permission.Users on the shared permission object.
			table.Columns.AddToggleButton("Add/Remove", Permission.Users);
		}
	}
}

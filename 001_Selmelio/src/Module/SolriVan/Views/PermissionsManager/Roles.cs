/*
 * Tab for one permission's roles. It lists every role from the API sorted by name, with a toggle
 * column bound to the permission's Roles collection, so each row can be added to or removed from
 * it.
 */
using System.Linq;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.PermissionsManager {

	public class Roles : PluginViewTab<Role> {
		public const string NAME = "roles-assigned";
		public const string LABEL = "Required Security Roles";
		Permission Permission { get; }
		public Roles(PluginViewInstance req, Permission permission) : base(req, NAME, LABEL) {
			Icon= "users";
			Permission= permission;
		}

		public override void Configure() {
			var table= AddTable(() => APIExtensions.ArgyleFoxAPI(WEBSITE).Roles.All.Values.OrderBy(p => p.Name));
			table.Columns.Add("Role", r => r.Name);
			// Toggles write straight into Permission.Roles, the same object the Users tab edits.
			table.Columns.AddToggleButton("Add/Remove", Permission.Roles);
		}
	}
}

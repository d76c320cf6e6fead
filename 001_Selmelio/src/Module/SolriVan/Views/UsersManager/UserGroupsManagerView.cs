/*
 * Registers the users manager view under module "argylefox" and section "user-groups-manager".
 * Configure adds five actions: add group, add user, add role, delete group and change password.
 * Each request gets a UsersManager Instance, which builds the tabs.
 */
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.UsersManager {
	public class UserGroupsManagerView : PluginView {

		/// <summary>
		/// Section returns this constant, so the section key and Name always match.
		/// </summary>
		internal const string Name = "user-groups-manager";

		public UserGroupsManagerView(iWebsite website) : base(website) {
		}

		public override string Module => "argylefox";



		public override string Section => Name;



		public override void Configure() {
			AddAction(new Actions.AddGroup(this));
			AddAction(new Actions.AddUser(this));
			AddAction(new Actions.AddRole(this));
			AddAction(new Actions.GroupDelete(this));
			AddAction(new Actions.ChangePassword(this));
		}

		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field) {
			return new Instance(this, spid, id, field);
		}

	}
}

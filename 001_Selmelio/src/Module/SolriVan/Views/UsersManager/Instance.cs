/*
 * Titles the users manager page and adds its four tabs in this order: users, roles, groups and
 * sessions.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;


namespace Selmelio.Module.SolriVan.Views.UsersManager {
	public class Instance : PluginViewInstance {

		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) {

		}


		public override void Configure() {

			Title = "Argyle Fox Users Manager";
			
			Tabs.Add(new Tabs.Users(this));
			Tabs.Add(new Tabs.Roles(this));
			Tabs.Add(new Tabs.Groups(this));
			Tabs.Add(new Tabs.Sessions(this));

			
		}
	}
}

/*
 * Defines the permissions-manager view and its instance. Instance.Configure loads the permission
 * named by the app id, then the datastore item it points to by spid and id. It titles the page
 * with the item's name and adds the Roles and Users tabs, which both edit that same permission
 * object. If either lookup fails, the page gets an error title and no tabs.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.PermissionsManager {
	public class View : PluginView {
		public View(iWebsite website) : base(website) { }
		public override string Module => "argylefox";
		public override string Section => "permissions-manager";
		public override void Configure() { }
		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
	}

	public class Instance : PluginViewInstance {
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) {
		}
		public override void Configure() {
			if(!APIExtensions.ArgyleFoxAPI(WEBSITE).Permissions.Get(AppId, out var permission))
				{ Title = "Error: Permission object not found. id=" + AppId; return; }
			// The item is found from the permission's own ItemSpid and ItemId, not from the
			// request.
			if(!DatastoreItems.Get(WEBSITE, permission.ItemSpid, permission.ItemId, out var item))
				{ Title = "Error: Item object not found. spid=" +permission.ItemSpid+", id=" + permission.ItemId; return; }
			Title = item.Name;
			SubTitles.Add("Permissions Manager");
			Tabs.Add(new Roles(this, permission));
			Tabs.Add(new Users(this, permission));
		}
	}
}

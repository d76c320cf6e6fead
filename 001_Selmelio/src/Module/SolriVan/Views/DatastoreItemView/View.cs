/*
 * Defines the datastore-item-manager user view and its instance. The view passes the current user
 * into each Instance. Configure then finds the datastore by spid, the item by id, and checks the
 * user's permission on that item before adding the History tab. Any failed step only sets Title
 * and adds no tabs.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.Views.DatastoreItemView
{
	public class View : UserPluginView {
		public const string Name = "datastore-item-manager";
		public View(iWebsite website) : base(website) { }
		public override string Module => "argylefox";
		public override string Section => Name;
		public override void Configure() { }
		public override Instance<ArgyleFoxRequest> CreateInstance(User user, string spid, int id, string field) => new Instance(this, user, spid, id, field);
	}

	public class Instance : UserPluginViewInstance {
		public Instance(PluginView view, User user, string spid, int id, string field) : base(view, user, spid, id, field) {
		}
		public override void Configure() {
			if(!WEBSITE.Datastores.Get(AppSpid, out Datastore datastore))
				{ Title = "Datastore ["+ AppSpid +"] not found"; return; }
			if(!datastore.Items.Get(AppId, out DatastoreItem item))
				{ Title = "Item not found"; return; }
			// The permission check comes last, so a missing datastore or item is reported before
			// access is considered.
			if(!User.IsPermittedTo(item))
				{ Title = "The Security permissions on this item do not allow you to edit it."; return; }
			Tabs.Add(new Tabs.History(this, item));
		}
	}
}

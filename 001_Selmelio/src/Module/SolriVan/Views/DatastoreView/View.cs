/*
 * Defines the datastore-manager view and its instance. The view registers the add and export
 * actions and the two remove actions. The library container tables refer to the remove actions by
 * type. Each Instance finds the datastore by app id, titles the page with its name and adds the
 * Fields, Library Containers and Base Page Library Containers tabs.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;

namespace Selmelio.Module.SolriVan.Views.DatastoreView
{
	public class View : PluginView {
		public const string Name = "datastore-manager";
		public View(iWebsite website) : base(website) { }
		public override string Module => "argylefox";
		public override string Section => Name;
		public override void Configure() {
			AddAction(new Actions.AddLibrarySection(this));
			AddAction(new Actions.ExportDatastore(this));
			AddAction(new Actions.RemoveBasePageLibrarySection(this));
			AddAction(new Actions.RemoveLibrarySection(this));
		}
		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
	}

	public class Instance : PluginViewInstance {
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) {
		}
		public override void Configure() {
			var datastore = WEBSITE.Datastores.Get(AppId);
			// A missing datastore leaves the title unset and adds no tabs.
			if(datastore == null) return;
			Title = datastore.Name;
			SubTitles.Add("Datastore Manager");
			Tabs.Add(new Tabs.Fields(this));
			Tabs.Add(new Tabs.LibrarySections(this));
			Tabs.Add(new Tabs.BasePageLibrarySections(this));
		}
	}
}

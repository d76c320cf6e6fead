/*
 * Tab that lists the library containers attached to a datastore's base page, with a remove action
 * on each row and drag sorting. The Datastore property looks the datastore up again on every
 * access. Each row is resolved by matching the stored entry's module and section against the pages
 * API's library sections.
 */
using System.Collections.Generic;
using System.Linq;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Module.Pages3;

namespace Selmelio.Module.SolriVan.Views.DatastoreView.Tabs {

	public class BasePageLibrarySections : PluginViewTab<LibrarySection> {
		public const string NAME = "BasePageLibrarySections";
		public const string LABEL = "Base Page Library Containers";

		public BasePageLibrarySections(Instance req) : base(req, NAME, LABEL) 
				{ Icon = "krw"; }

		/// <summary>
		/// Evaluated on each use, so every call below performs a fresh lookup by app id.
		/// </summary>
		Datastore Datastore => WEBSITE.Datastores.Get(Instance.AppId);

		public override void Configure() {
			// With no datastore the tab gets no table.
			if(Datastore == null) return;
			var table = AddTable(() => Datastore.PageSettings().BasePageLibrarySections.All.Select(l => WEBSITE.PagesAPI().LibrarySections.Find(l.Module, l.Section)));
			table.Columns.Add("Module", i => i.Module);
			table.Columns.Add("Section", i => i.Section);
			// RemoveBasePageLibrarySection is the matching action that the datastore view
			// registers.
			table.Columns.AddAction(typeof(Actions.RemoveBasePageLibrarySection));

			table.EnableSorting(SortHandler);
		}
		/// <summary>
		/// Moves item in front of before in the base page list and always reports success.
		/// </summary>
		bool SortHandler(LibrarySection item, LibrarySection before) {
			Datastore.PageSettings().BasePageLibrarySections.SetListOrder(item, before);
			return true;
		}
		bool IsToggled(LibrarySection section) => Datastore.PageSettings().LibrarySections.Contains(section);
		bool Toggle(LibrarySection section, bool status) {
			if(status) Datastore.PageSettings().LibrarySections.Add(section);
			else Datastore.PageSettings().LibrarySections.Remove(section);
			return true;
		}
	}
}

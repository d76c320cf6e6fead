/*
 * Tab that lists the library containers used for each datastore item, with a remove action on each
 * row and drag sorting. The Datastore property looks the datastore up again on every access. Each
 * row is resolved by matching the stored entry's module and section against the pages API's
 * library sections.
 */
using System.Collections.Generic;
using System.Linq;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Module.Pages3;

namespace Selmelio.Module.SolriVan.Views.DatastoreView.Tabs {

	public class LibrarySections : PluginViewTab<LibrarySection> {
		public const string NAME = "LibrarySections";
		public const string LABEL = "Library Containers";

		public LibrarySections(Instance req) : base(req, NAME, LABEL) 
				{ Icon = "connectdevelop"; }

		Datastore Datastore => WEBSITE.Datastores.Get(Instance.AppId);

		public override void Configure() {
			// With no datastore the tab gets no table.
			if(Datastore == null) return;
			var table = AddTable(() => Datastore.PageSettings().LibrarySections.All.Select(l => WEBSITE.PagesAPI().LibrarySections.Find(l.Module, l.Section)));
			table.Columns.Add("Module", i => i.Module);
			table.Columns.Add("Name", i => i.Section);
			// RemoveLibrarySection is the matching action that the datastore view registers.
			table.Columns.AddAction(typeof(Actions.RemoveLibrarySection));

			table.EnableSorting(SortHandler);
		}
		/// <summary>
		/// Moves item in front of before in the per-item list and always reports success.
		/// </summary>
		bool SortHandler(LibrarySection item, LibrarySection before) {
			Datastore.PageSettings().LibrarySections.SetListOrder(item, before);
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

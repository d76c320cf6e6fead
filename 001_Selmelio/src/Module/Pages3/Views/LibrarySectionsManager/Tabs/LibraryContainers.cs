/*
 * Shows the container library as a table sorted by module and then by section name. Each library
 * section gets icon, module and name columns plus edit and delete buttons.
 */
using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.LibrarySectionsManager.Tabs
{
	public class LibraryContainers : ArgyleFox.PluginViewTab<LibrarySection>
	{
		public const string NAME = "library-containers";
		public const string LABEL = "Container Library";

		public LibraryContainers(Instance req) : base(req, NAME, LABEL)
		{
			Icon = "dashboard";
		}

		API API => WEBSITE.PagesAPI();

		public override void Configure()
		{
			// The rows are supplied as a function over API.LibrarySections.All rather than as a
			// fixed list.
			var table = AddTable(() => API.LibrarySections.All.Values.OrderBy(d => d.Module).ThenBy(d => d.Section));
			table.Columns.AddImageColumn("Icon", ls => ls.Icon);
			table.Columns.Add("Module", i => i.Module);
			table.Columns.Add("Name", i => i.Section);
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
		}
	}
}

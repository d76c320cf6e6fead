/*
 * Defines the Redirects tab, a table of redirects ordered by ListOrder. It shows name, source and
 * target, offers edit, delete and toggle buttons, and has sorting enabled against the redirects
 * collection.
 */
using Selmelio.Database;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Linq;
using Table = Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table;


using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3.Views.PagesManager.Tabs
{
	public class Redirects : PluginViewTab<Redirect>
	{

        public const string NAME		= "Redirects";
        public const string LABEL		= "Redirects";
        API API { get { return WEBSITE.PagesAPI(); } }


        /// <summary>
        /// Takes the base PluginViewInstance rather than the pages manager Instance, unlike the
        /// other tabs here.
        /// </summary>
        public Redirects(Selmelio.Module.SolriVan.PluginViewInstance req) : base(req, NAME, LABEL)
		{
			Icon = "forward";
		}

		public override void Configure()
		{
			var table = AddTable(() => API.Redirects.All.Values.OrderBy(d => d.ListOrder));

			table.Columns.Add("Redirect", r => r.Name);
			table.Columns.Add("From", r => r.From);
			table.Columns.Add("To", r => r.To);
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
			table.Columns.AddToggleButton(() => API.Redirects);

			// Sorting is bound to the same collection as the toggle, matching the ListOrder
			// ordering of the rows.
			table.EnableSorting(API.Redirects);

		}
	}
}

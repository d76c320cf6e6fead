/*
 * Defines the Visitors tab, an object tab built with Visitor.ItemConfiguration that lists every
 * visitor with the most recent visit first. It shows id, IP address, the first six characters of
 * the cookie, first and latest visit times and the first referrer. Each row also has the
 * browsing-history action and an edit button.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Module.Pages3.Views.VisitorsManager.Actions;
using System.Linq;
using Selmelio.Core;
using Table = Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table;


namespace Selmelio.Module.Pages3.Views.VisitorsManager.Tabs
{
	public class Visitors : PluginViewObjectTab<Visitor>
	{

		public const string  NAME    = "Visitors";
        public const string  LABEL   = "Visitors";

		public Visitors(PluginViewInstance req) : base(req, NAME, LABEL, Visitor.ItemConfiguration)
		{
			Icon = "users";
		}

        API API { get { return WEBSITE.PagesAPI(); } }

		public override void Configure()
		{
			var table = AddTable(() => API.Visitors.All().Values.OrderByDescending(d => d.LastVisit));

			table.Columns.Add("Visitor #", v => v.Id);
			table.Columns.Add("IP Address", v => v.IpAddress);
			table.Columns.Add("Cookie", v => v.Cookie.Left(6));
			table.Columns.Add("First Visit", v => v.FirstVisit);
			table.Columns.Add("Latest Visit", v => v.LastVisit);
			table.Columns.Add("Originated From", v => v.FirstReferer);
			// ViewHistory reports an error message when the visitor id it receives is not found.
			table.Columns.AddAction(typeof(ViewHistory));
			table.Columns.AddEditButton();
		}
	}
}

/*
 * Lists every user session with the most recent request first. Columns show the date, a link to
 * the session's user labelled with the user's name, the IP address and the browser string.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Linq;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Tabs {
	public class Sessions : PluginViewTab<UserSession> {
		public new const string NAME = "Sessions";
		public const string LABEL = "Sessions";


		public Sessions(Instance req) : base(req, NAME, LABEL) {
			Icon = "check-circle-o";
		}

		private ArgyleFox API => WEBSITE.ArgyleFoxAPI();

		public override void Configure() {
			// The row source is already sorted by LastRequest descending, so the table opens
			// newest first.
			var table = AddTable(() => API.Users.Sessions.All.Values.OrderByDescending(i=>i.LastRequest));
			table.Columns.Add("Date", e => e.LastRequest,true).OrderBy(true);
			// For each session the link targets its User and shows that user's Name as the text.
			table.Columns.AddEditLink("User",i=>i.User, (s,u)=>u.Name);
			table.Columns.Add("IP Address", (e) => e.IpAddress);
			table.Columns.Add("Browser", (e) => e.UserAgent);
		}


	}
}

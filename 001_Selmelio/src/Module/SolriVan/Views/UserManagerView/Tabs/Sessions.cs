/*
 * Lists one user's sessions, dated by their last request, with IP address and browser user agent.
 */
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.Views.UserManagerView.Tabs
{
	public class Sessions : PluginViewTab<UserSession>
	{
		public const string NAME = "Sessions";
		public const string LABEL = "Sessions";

		public Sessions(Instance req, User parent) : base(req, NAME, LABEL) 
		{
			Icon = "check-circle-o";
			Parent = parent;
		}

		private User Parent { get; }

		public override void Configure()
		{
			Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table<SolriVanRequest,UserSession> table = this.AddTable(() => Parent.Sessions.Ordered);

			// The date shown is the time of the session's last request, not when the session
			// started. OrderBy(true) is applied to this column, as on the login tabs.
			table.Columns.Add("Date", (e) => e.LastRequest, true).OrderBy(true);
			table.Columns.Add("IP Address", (e) => e.IpAddress);
			table.Columns.Add("Browser", (e) => e.UserAgent);
		}
	}
}

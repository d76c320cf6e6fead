using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UserManagerView.Tabs
{
	public class Logins : PluginViewTab<UserLogin>
	{
		public const string NAME = "Logins";
		public const string LABEL = "Successful Logins";

		public Logins(Instance req, User parent) : base(req, NAME, LABEL) 
		{
			Icon = "check-circle-o";
			Parent = parent;
		}

		private User Parent { get; }

		public override void Configure()
		{
			// Reads only this user's successful logins, sorted by date by default; this Date
			// column shows the date only, unlike the failed-logins one, which adds the time.
			Table<SolriVanRequest,UserLogin> table = this.AddTable(() => Parent.Logins.Ordered);

			table.Columns.Add("Date", (e) => e.Date).OrderBy(true);
			table.Columns.Add("IP Address", (e) => e.IpAddress);
		}
	}

	public class FailedLogins : PluginViewTab<UserFailedLogin>
	{
		public const string NAME = "FailedLogins";
		public const string LABEL = "Failed Logins";

		public FailedLogins(Instance req, User parent) : base(req, NAME, LABEL) 
		{
			Icon = "ban";
			Parent = parent;
		}

		private User Parent { get; }

		public override void Configure()
		{
			// Failed attempts are kept apart from successful ones and dated with their time, newest
			// order set by OrderBy(true).
			Table<SolriVanRequest,UserFailedLogin> table = this.AddTable(() => Parent.FailedLogins.Ordered);

			table.Columns.Add("Date", (e) => e.Date, true).OrderBy(true);
			table.Columns.Add("IP Address", (e) => e.IpAddress);
		}
	}
}

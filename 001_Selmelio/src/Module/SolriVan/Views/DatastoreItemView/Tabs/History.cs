/*
 * Builds the History tab of the datastore item view: a table of log entries for one item, newest
 * first, showing date, user, action, changed property and new value. Super admins also get a
 * Revert action on each row.
 */
using System.Linq;
using Selmelio.Module.Logs;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.Views.DatastoreItemView.Tabs {
	public class History : PluginViewObjectTab<Log> {
		public const string NAME = "history";
		public const string LABEL = "History";

		DatastoreItem DatastoreItem { get; }
		User User { get; }

		public History(Instance req, DatastoreItem datastoreItem) : base(req, NAME, LABEL,
				new ItemConfiguration<Log>(i => i.Id+"", i => "argylefox-logs", i => i.Name, i => new[]{i.Text})) {
			Icon = NAME;
			DatastoreItem = datastoreItem;
			User = req.User;
		}

		public override void Configure() {
			// The query sits inside a lambda, so the log lookup runs whenever the table calls it
			// rather than once here.
			var table = AddTable(() => WEBSITE.LogsAPI().Logs.For(DatastoreItem.Datastore.Spid, DatastoreItem.Id, 0).OrderByDescending(d => d.Date));
			table.Columns.Add("Date", i => i.Date+"");
			table.Columns.Add("User", i => i.UserName);
			table.Columns.Add("Action", i => i.PastTenseActionWord);
			table.Columns.Add("Property Changed", i => i.Field);
			table.Columns.Add("New Value", i => i.Value);
			// User is the instance's user, captured in the constructor.
			if(User.IsSuperAdmin)
				table.Columns.AddAction(typeof(Actions.Revert));
			
		}
		
	}
}

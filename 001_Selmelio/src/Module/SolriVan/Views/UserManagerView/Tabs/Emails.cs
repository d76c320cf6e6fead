/*
 * Lists the emails whose recipient list contains this user's address, showing date, subject,
 * queued and sent flags, with an edit button.
 */
using Selmelio.Core;
using Selmelio.Module.Emails;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UserManagerView.Tabs
{
	public class Emails : PluginViewTab<Email>
	{
		public const string NAME = "emails";
		public const string LABEL = "Emails";

		public Emails(Instance req, User parent) : base(req, NAME, LABEL) 
		{
			Icon = "mail-forward";
			Parent = parent;
		}

		private User Parent { get; }

		public override void Configure()
		{
			// A user without an address gets no table at all.
			if (Parent.Email.IsEmpty())
				return;

			// The address is read from the User captured when the tab was built, and it is checked
			// each time the row delegate runs.
			Table<SolriVanRequest,Email> table = this.AddTable(() => WEBSITE.EmailsAPI().Emails.All.Values.Where(e => e.ListOfRecipients.Contains(Parent.Email)) );
			
			table.Columns.Add("Date", (e) => e.Date, true);
			table.Columns.Add("Subject", (e) => e.Subject);
			table.Columns.Add("Queued?", (e) => e.IsQueued);
			table.Columns.Add("Sent?", (e) => e.IsSent);
			table.Columns.AddEditButton();
		}
	}
}

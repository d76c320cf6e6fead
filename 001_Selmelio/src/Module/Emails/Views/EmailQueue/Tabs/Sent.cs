/*
 * Defines the tab listing emails marked as sent, newest Id first. It shows the same columns as the
 * failed tab except the error message, with only an edit button per row.
 */
using Selmelio.Core;

using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;

namespace Selmelio.Module.Emails.Views.EmailQueue.Tabs
{
    public class Sent : PluginViewTab<Email>
    {
        /// <summary>
        /// Delete removes rows from the table under this name, so it must stay equal to the string
        /// used there.
        /// </summary>
        public new const string NAME = "sent-emails";
        public new const string LABEL = "Sent E-Mails";
        private API API => WEBSITE.EmailsAPI();
        public Sent(Instance req) : base(req, NAME, LABEL)
        {
        }
        public override void Configure()
        {
            // Tables
            var emails = AddTable(() => API.Emails.All.Values.Where(em=>em.IsSent).OrderByDescending(pp=>pp.Id));
            emails.Columns.Add("Id", (i) => i.Id).OrderBy(true);
            emails.Columns.Add("Date", (i) => i.Date).OrderBy(true);
            emails.Columns.Add("Subject", (i) => i.Subject);
            emails.Columns.Add("To", (i) => i.Recipients.All.Select(r => r.EmailAddress).ToUL());
            emails.Columns.Add("From", (i) => i.FromName + " &lt;" + i.FromAddress + "&gt;");
            emails.Columns.Add("# Attachments", (i) => i.NumberOfAttachments);
            emails.Columns.AddEditButton();
        }
    }
}

/*
 * Defines the tab listing emails still waiting in the queue, newest Id first. The table source is
 * a lambda, so the filter runs each time the table is read. Each row offers an edit button plus
 * the Delete and Send actions, which are resolved from the view by type and so must be registered
 * in View.Configure.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Emails.Views.EmailQueue.Actions;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;
using Selmelio.Core;

namespace Selmelio.Module.Emails.Views.EmailQueue.Tabs
{
    public class FailedToSend : PluginViewTab<Email>
    {
        /// <summary>
        /// This name is also the table key that Delete and Send remove rows from.
        /// </summary>
        public new const string NAME = "FailedToSend";
        public new const string LABEL = "Failed To Send";
        private API API => WEBSITE.EmailsAPI();
        public FailedToSend(Instance req) : base(req, NAME, LABEL)
        {
        }
        public override void Configure()
        {
            // Tables
            var emails = AddTable(() => API.Emails.All.Values.Where(em => em.IsQueued).OrderByDescending(pp => pp.Id));
            emails.Columns.Add("Id", (i) => i.Id).OrderBy(true);
            emails.Columns.Add("Date", (i) => i.Date).OrderBy(true);
            emails.Columns.Add("Subject", (i) => i.Subject);
            emails.Columns.Add("Error Message", (i) => i.ErrorMessages);
            emails.Columns.Add("To", (i)=> i.Recipients.All.Select(r => r.EmailAddress).ToUL());
            // Angle brackets are HTML-escaped so the address renders as text: a sender named A
            // with address B shows as A <B>.
            emails.Columns.Add("From", (i)=>i.FromName + " &lt;" + i.FromAddress + "&gt;");
            emails.Columns.Add("# Attachments", (i) => i.NumberOfAttachments);
            emails.Columns.AddEditButton();
            emails.Columns.AddAction(Request.View.FindAction(typeof(Delete)));
            emails.Columns.AddAction(Request.View.FindAction(typeof(Send)));
        }
    }
}

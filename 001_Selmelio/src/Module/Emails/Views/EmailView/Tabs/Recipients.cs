/*
 * Defines the tab listing the recipients of one email passed in at construction. Each row shows
 * the address and an edit button. A Sent? toggle's handler writes the new status straight to the
 * recipient's IsSent flag, and its getter reads the flag back for display.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Emails.Views.EmailQueue.Actions;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;

namespace Selmelio.Module.Emails.Views.EmailView.Tabs
{
    public class Recipients : PluginViewTab<EmailRecipient>
    {
        public new const string NAME = "recipients";
        public new const string LABEL = "Recipients";
        private API API => WEBSITE.EmailsAPI();
        private Email Parent { get; }
        public Recipients(Instance req, Email email) : base(req, NAME, LABEL) => Parent = email;
        public override void Configure()
        {
            // Tables
            var recipients = AddTable(() => Parent.Recipients.All);
            recipients.Columns.Add("Email Address", (i) => i.EmailAddress);
            recipients.Columns.AddEditButton();
            recipients.Columns.AddToggleButton(label: "Sent?", 
                                               updateHandler: delegate (EmailRecipient r, bool status) { r.IsSent = status; }, 
                                               statusGetter: (r) => r.IsSent);
        }
    }
}

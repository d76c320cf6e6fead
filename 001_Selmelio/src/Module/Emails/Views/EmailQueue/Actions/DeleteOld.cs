/*
 * Backs a toolbar button that bulk-deletes emails older than a chosen number of days. Input shows
 * a modal asking for that number, defaulting to 90. OnRequest validates it and picks every email
 * dated before the cutoff. It deletes them in one call, refreshes the email collection and reports
 * the count in a toast.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Linq;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class DeleteOld : PluginViewAction
    {
        public new const string ACTION = "DeleteOld";
        public DeleteOld(PluginView view) : base(view)
        {
            Icon = "trash";
            ContainsInput = true;
            IsButton = true;
            RefreshAfter = true;
        }
        public override string Name => ACTION;
        public override string Label => "Delete Old Emails...";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private API API => WEBSITE.EmailsAPI();
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            int days = req.Request.PInt("days");
            // Zero and negative counts are rejected, so the cutoff always lies at least one full
            // day before today.
            if(days < 1)
            {
                req.SetErrorMessage("Invalid value entered.");
                return false;
            }
            DateTime now = DateTime.Now.Date;
            // The cutoff is midnight, the set number of days back. With days = 90, an email
            // stamped at any hour 90 days ago is kept, because it is not earlier than that
            // midnight. One stamped late on the day 91 days ago is deleted.
            DateTime cutDate = now.AddDays(-days);
            Email[] oldEmails = API.Emails.All.Values.Where(em => em.Date < cutDate).ToArray();
            if (!API.Emails.Delete(oldEmails, out string errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            // Refresh runs only after the bulk delete succeeds, and the toast then reports the
            // length of the selected array.
            API.Emails.Refresh();
            req.AddToastResponse($"You just cleared out {oldEmails.Length} old emails.");
            return true;
        }
        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            Input input = new Input { Title = "Delete Old Emails...", Type = Do.Input.Types.Modal };
            // The key "days" is what OnRequest reads, and "90" is the preset value.
            input.AddField("Delete all emails older than this many days", InputFieldTypes.Integer, "days", "90");
            return input;
        }
    }
}

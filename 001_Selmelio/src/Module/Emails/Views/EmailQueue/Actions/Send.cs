/*
 * Backs a per-row action that resends one queued email. It loads the email by the request Id,
 * calls its Send and copies any error message into the response. On success it removes that
 * email's row from the FailedToSend table.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class Send : PluginViewAction
    {
        public new const string ACTION = "send";
        public Send(PluginView view) : base(view)
        {
            Icon = "angle-right";
            ContainsInput = false;
            IsButton = false;
            RefreshAfter = false;
        }
        public override string Name => ACTION;
        public override string Label => "Send";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private API API => WEBSITE.EmailsAPI();
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            Email email = API.Emails.Get(req.Request.Id);
            if (email == null)
            {
                req.SetErrorMessage("Could not find that email.");
                return false;
            }
            if (!email.Send(out string errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            // Only the failed table is updated, and the row key is the Id of the email just loaded
            // by the request Id.
            req.AddRemoveTableRowResponse("FailedToSend", email.Id);
            return true;
        }
    }
}

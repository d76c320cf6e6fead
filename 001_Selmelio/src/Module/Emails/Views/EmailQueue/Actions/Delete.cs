/*
 * Backs a per-row action that deletes one email by the request Id. It looks the email up and asks
 * it to delete itself, passing any error text back to the response. On success it tells the page
 * to drop the matching row from both the failed and the sent email tables.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class Delete : PluginViewAction
    {
        public new const string ACTION = "delete";
        public Delete(PluginView view) : base(view)
        {
            Icon = "trash";
            ContainsInput = false;
            IsButton = false;
            // No refresh is requested because the row-removal responses below update the page.
            RefreshAfter = false;
        }
        public override string Name => ACTION;
        public override string Label => "Delete";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private API API => WEBSITE.EmailsAPI();
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            Email email;
            if (!API.Emails.Get(req.Request.Id, out email))
            {
                req.SetErrorMessage("Could not find that email.");
                return false;
            }
            if (!email.Delete(out string errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            // These table names equal the NAME constants of the FailedToSend and Sent tabs, so the
            // strings must be kept equal.
            req.AddRemoveTableRowResponse("FailedToSend", req.Request.Id);
            req.AddRemoveTableRowResponse("sent-emails", req.Request.Id);
            return true;
        }        
    }
}

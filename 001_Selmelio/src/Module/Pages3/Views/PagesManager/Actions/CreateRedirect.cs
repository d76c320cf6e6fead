/*
 * Creates a site-wide redirect whose form and validation both live on Redirect.Model. Input
 * returns GetCreateInput, and OnRequest passes the request to ReceiveInput, which yields either a
 * model or an error text. Only a model that passes ReceiveInput reaches API.Redirects.Create.
 */
using System;

using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class CreateRedirect : PluginViewAction
    {
        public const string ACTION = "CreateRedirect";

        private API API
        {
            get
            {
                return WEBSITE.PagesAPI();
            }
        }

        public CreateRedirect(PluginView view)
            : base(view)
        {
            IsButton = true;
            ContainsInput = true;
            Icon = "plus";
            RefreshAfter = true;
        }

        public override string Name
        {
            get
            {
                return ACTION;
            }
        }

        public override string Label
        {
            get
            {
                return "Create Redirect";
            }
        }

        public override System.Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke
        {
            get
            {
                return OnRequest;
            }
        }

        private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
        {
            Redirect.Model model;
            string error;

            // If ReceiveInput fails, its message is shown as is and the create call is skipped.
            if (!Redirect.Model.ReceiveInput(req.Request, out model, out error))
            {
                req.SetErrorMessage(error);

                return false;
            }

            API.Redirects.Create(model);

            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            // The form is built by Redirect.Model, so its field keys match what ReceiveInput
            // reads.
            return Redirect.Model.GetCreateInput();
        }
    }
}

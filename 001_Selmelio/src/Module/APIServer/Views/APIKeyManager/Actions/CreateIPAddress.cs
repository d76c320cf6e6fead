/*
 * Plugin view action that adds an IP address to the API key the manager view is showing. Input
 * supplies the form from APIKeyIpAddress.Model. Invoke runs OnRequest, which finds the key by the
 * request's AppId, hands the request to ReceiveCreateInput and reports any failure through
 * SetErrorMessage. RefreshAfter is set, so the view reloads after the action runs.
 */
using Selmelio.Module.APIServer.Views.APIServerManager.Actions;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.APIServer.Views.APIKeyManager.Actions
{
    public class CreateIPAddress : PluginViewAction
    {
        public const string ACTION = "CreateIPAddress";

        public CreateIPAddress(PluginView view) : base(view)
        {
            Icon = "plus";

            ContainsInput = true;
            RefreshAfter = true;
            IsButton = true;
        }

        API API => WEBSITE.APIServerAPI();


        public override string Name => ACTION;
        public override string Label => "Create IP Address";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // Business Rules
            if (!API.APIKeys.Get(req.AppId, out APIKey? apiKey))
            {
                // AppId is also the id that the APIKeyManager Instance uses to load its key, so
                // the new address is attached to the key shown on the page.
                req.SetErrorMessage("API Key not found");
                return false;
            }

            if (!APIKeyIpAddress.Model.ReceiveCreateInput(req.Request, apiKey, out APIKeyIpAddress? newItem, out string? errorMessage))
            {
                // The message comes from ReceiveCreateInput. Its current version always returns
                // true, so this branch only matters if that method starts to reject input.
                req.SetErrorMessage(errorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The form does not depend on the request, so each call builds the same single-field form.
        /// </summary>
        public override Input? Input(InstanceRequest<SolriVanRequest> req)
        {
            return APIKeyIpAddress.Model.GetCreateInput();
        }


    }
}

/*
 * Action on the API server manager that creates a new API key. Input returns the form from
 * APIKey.Model.GetCreateInput. OnRequest passes the posted request to APIKey.Model.ReceiveInput.
 * On failure it shows that method's error message and returns false. Because RefreshAfter is set,
 * the key list reloads afterward.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.APIServer.Views.APIServerManager.Actions
{
    public class CreateAPIKey : PluginViewAction
    {
        public const string ACTION = "CreateAPIKey";

        public CreateAPIKey(PluginView view) : base(view)
        {
            Icon = "plus";

            ContainsInput = true;
            RefreshAfter = true;
            IsButton = true;
        }

        public override string Name => ACTION;
        public override string Label => "Create API Key";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // Deconstruct Request
            var data = req.Request;

            // Business Rules
            if (!APIKey.Model.ReceiveInput(data, out APIKey? newItem, out string? errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }

            // The new key in newItem is not used by this action.
            return true;
        }

        public override Input? Input(InstanceRequest<SolriVanRequest> req)
        {
            return APIKey.Model.GetCreateInput();
        }
    }
}

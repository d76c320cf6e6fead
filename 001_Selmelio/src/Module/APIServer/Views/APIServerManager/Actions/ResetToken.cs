/*
 * Row action that replaces an API key's token after the user confirms. Input looks up the key by
 * the request Id. It returns a confirmation form, or null when no key has that id. OnRequest
 * repeats the lookup on its own, calls ResetToken on the key, and reports the result with a toast.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.APIServer.Views.APIServerManager.Actions
{
    public class ResetToken : PluginViewAction
    {
        public const string ACTION = "ResetToken";

        public ResetToken(PluginView view) : base(view)
        {
            Icon = "history";

            ContainsInput = true;
            // The APIKeys tab attaches this action to each row by type instead of showing it as a
            // button.
            IsButton = false;
        }

        public override string Name => ACTION;
        public override string Label => "Reset Token";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        public override Input? Input(InstanceRequest<SolriVanRequest> req)
        {
            API api = this.WEBSITE.APIServerAPI();

            // A null form is returned for a missing key. OnRequest then reports the missing key
            // itself.
            if (!api.APIKeys.Get(req.Request.Id, out APIKey? item))
                return null;

            Input input = new Input()
            {
                Title = this.Label,
            };

            // The confirmation is registered under the key "sure".
            input.AddConfirmation($"Are you sure you want to reset this token?", "sure");

            return input;
        }

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            API api = this.WEBSITE.APIServerAPI();

            // The key is looked up again here because Input and Invoke are separate calls.
            if (!api.APIKeys.Get(req.Request.Id, out APIKey? item)) { 
                req.SetErrorMessage("API key not found");
                return false;
            }

            item.ResetToken();

            // RefreshAfter is not set, so the table stays as it is and only the toast confirms the
            // change.
            req.AddToastResponse("The token has been reset.");

            return true;
        }
    }
}

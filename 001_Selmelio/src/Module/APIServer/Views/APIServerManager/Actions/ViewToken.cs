/*
 * Row action that shows an API key's token. OnRequest finds the key by the request Id and puts its
 * Sid into a message titled "Token Viewer". If no key has that id, it sets an error instead. The
 * action takes no input and does not refresh the view, since nothing is changed.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.APIServer.Views.APIServerManager.Actions
{
    public class ViewToken : PluginViewAction
    {
        public const string ACTION = "ViewToken";

        public ViewToken(PluginView view) : base(view)
        {
            Icon = "search";

            ContainsInput = false;
            IsButton = false;
            RefreshAfter = false;
        }

        public override string Name => ACTION;
        public override string Label => "View Token";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // Deconstruct Request
            int apiKeyId = req.Request.Id;

            // Business Rules
            if (!WEBSITE.APIServerAPI().APIKeys.Get(apiKeyId, out APIKey? item)) {
                req.SetErrorMessage("API key not found");
                return false;
            }

            // Response
            req.SetMessageTo("Token Viewer", item.Sid);

            // Returning true lets the message set above reach the user.
            return true;
        }
    }
}

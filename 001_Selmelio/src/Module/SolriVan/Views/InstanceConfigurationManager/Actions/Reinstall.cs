/*
 * Re-runs the resource install for one plugin module, chosen from the plugin lookup by the
 * request's Id. It confirms with a toast and, with RefreshAfter off, leaves the page as it was.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Actions
{
    public class Reinstall : PluginViewAction
    {
        public const string ACTION = "Reinstall";

        public Reinstall(PluginView view) : base(view)
        {
            IsButton = false;
            ContainsInput = false;
            Icon = "industry";
            RefreshAfter = false;
        }

        public override string Name => ACTION;

        public override string Label => "Re-Install";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // A missing module and a module without a resource controller both stop with an error
            // before Install is called.
            if (!WEBSITE.Plugins.Lookup.TryGetValue(req.Request.Id, out var module))
            {
                req.SetErrorMessage("Module not found.");
                return false;
            }
            if (module.ResourceController == null)
            {
                req.SetErrorMessage("This module's resource controller is not available.");
                return false;
            }

            module.ResourceController.Install();
            req.AddToastResponse("This plugins resources have been re-installed.");

            return true;
        }
    }
}

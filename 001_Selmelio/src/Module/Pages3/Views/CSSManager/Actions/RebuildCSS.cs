/*
 * Admin button action that invalidates the site's style overrides and then rewrites the minified
 * CSS, reporting the outcome on the request. Invoke returns OnRequest, which answers false with an
 * error message when the write fails and true with a toast when it succeeds.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.CSSManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager;
using Selmelio.Module.Pages3.Views.PageManager.Actions;
using Selmelio.Module.Pages3.Views.JavascriptManager.Tabs;


namespace Selmelio.Module.Pages3.Views.CSSManager.Actions
{
    public class RebuildCSS : PluginViewAction
    {
        public const string ACTION = "RebuildCSS";

        public RebuildCSS(PluginView view) : base(view)
        {
            // Marks the action as a button with no input form and no refresh afterwards, so the
            // only feedback is the toast or the error message.
            Icon = "simplybuilt";
            ContainsInput = false;
            IsButton = true;
            RefreshAfter = false;
        }

        public override string Name => ACTION;
        public override string Label => "Rebuild Minified CSS...";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // This runs before the write check on the same StyleOverrides object, so
            // WriteIfNecessary sees the overrides after invalidation. Swapping the two calls would
            // change what the check sees.
            WEBSITE.PagesAPI().StyleOverrides.Invalidate();

            // The error text follows the prefix; on failure no success toast is sent.
            if (!WEBSITE.PagesAPI().StyleOverrides.WriteIfNecessary(out var errorMessage))
            {
                req.SetErrorMessage("Error compiling minified css because " + errorMessage);
                return false;
            }

            req.AddToastResponse("CSS file has finished writing with no errors.");

            return true;
        }
    }
}

/*
 * Admin button action that recompiles the site's Javascript through
 * PagesAPI().Pages.CompileJavascripts and reports the result on the request. On failure it sets an
 * error message built from a fixed prefix plus the returned text and answers false. On success it
 * adds a toast and answers true.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.JavascriptManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager;
using Selmelio.Module.Pages3.Views.PageManager.Actions;


namespace Selmelio.Module.Pages3.Views.JavascriptManager.Actions
{
    public class RebuildJavascript : PluginViewAction
    {
        public const string ACTION = "RebuildJavascript";

        public RebuildJavascript(PluginView view) : base(view)
        {
            // Uses the same flag set as the CSS rebuild: a button with no input and no refresh
            // afterwards.
            Icon = "simplybuilt";
            ContainsInput = false;
            IsButton = true;
            RefreshAfter = false;
        }

        public override string Name => ACTION;
        public override string Label => "Rebuild Minified Javascript...";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // Unlike the CSS rebuild, nothing is invalidated first, so the compile call is the
            // whole operation.
            if (!WEBSITE.PagesAPI().Pages.CompileJavascripts(out var errorMessage))
            {
                req.SetErrorMessage("Error compiling javascripts because" + errorMessage);
                return false;
            }

            req.AddToastResponse("Javascript file has finished writing with no errors.");

            return true;
        }
    }
}

/*
 * Per-row action on the compilers table that makes one Javascript compiler the default. OnRequest
 * looks up the compiler by the request's Id, calls SetAsDefault and sends a toast. RefreshAfter is
 * true, so ToHtml can then draw a check mark in the row of whichever compiler reports IsDefault,
 * and other rows fall back to the base rendering.
 */
using Selmelio.Module.Pages3.Views.PageManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using Selmelio.Module.Attributes;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Views.JavascriptManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager;


namespace Selmelio.Module.Pages3.Views.JavascriptManager.Actions
{
    /////////////////////////////////////////////////////////////////////
    public class SetCompilerAsDefault : PluginViewAction<JavascriptCompiler>
    {
        public const string ACTION = "SetCompilerAsDefault";

        public SetCompilerAsDefault(PluginView view) : base(view)
        {
            Icon = "level-up";
            ContainsInput = false;
            IsButton = false;
            RefreshAfter = true;
        }

        public override string Name => ACTION;
        public override string Label => "Set As Default";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // If the Id is missing, the method answers false with an error and SetAsDefault is
            // never called.
            if (!API.JavascriptCompilers.Get(req.Request.Id, out var compiler))
            {
                req.SetErrorMessage("JavascriptCompiler not found.");
                return false;
            }

            compiler.SetAsDefault();
            req.AddToastResponse(compiler.Name + " has been set as the default.");
            return true;
        }

        public override string ToHtml(string column, JavascriptCompiler item)
        {
            // The default row gets only the check icon. For example, with compilers A and B where
            // B is the default, A shows the base action output and B shows the check.
            if (item.IsDefault)
                return "<i class=\"fa fa-check\"></i>";
            return base.ToHtml(column, item);
        }
    }
}

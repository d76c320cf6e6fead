/*
 * Rebuilds the path of the page the manager is open on through page.Path.Generate, with no input
 * form. On success the toast says the page's children are regenerated too. Otherwise the error
 * text from Generate is shown and the action fails.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PageManager.Actions
{
    public class GenerateSlug : PluginViewAction
    {
        public const string ACTION = "GenerateSlug";

        public GenerateSlug(PluginView view)
            : base(view)
        {
            Icon = "wrench";
            // No form is needed because the page comes entirely from AppId.
            ContainsInput = false;
            IsButton = true;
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
                return "Generate Slug...";
            }
        }

        public override System.Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke
        {
            get
            {
                return OnRequest;
            }
        }

        private API API
        {
            get
            {
                return WEBSITE.PagesAPI();
            }
        }

        private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
        {
            Page page;

            if (!API.Pages.Get(req.AppId, out page))
            {
                req.SetErrorMessage("Page not found.");

                return false;
            }

            string error;

            // Generate reports failure through its bool result and the out error, which becomes
            // the user's error message.
            if (!page.Path.Generate(out error))
            {
                req.SetErrorMessage(error);

                return false;
            }

            req.AddToastResponse("This page's slug and it's children have been regenerated.");

            return true;
        }
    }
}

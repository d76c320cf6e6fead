/*
 * Rebuilds slugs for the whole site from one button by calling Path.Generate on API.Pages.Home. On
 * success the toast says all page slugs are regenerated. Otherwise the error text from Generate is
 * shown and the action fails.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class GenerateSlugs : PluginViewAction
    {
        public const string ACTION = "GenerateSlugs";

        public GenerateSlugs(PluginView view)
            : base(view)
        {
            Icon = "wrench";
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
                return "Regenerate Slugs...";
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
            string error;

            // Starting at Home rather than at one page is what makes this the site-wide
            // counterpart of GenerateSlug.
            if (!API.Pages.Home.Path.Generate(out error))
            {
                req.SetErrorMessage(error);

                return false;
            }

            req.AddToastResponse("All page slugs have been regenerated.");

            return true;
        }
    }
}

/*
 * Clears cached page data from one button with no form. OnRequest calls API.Pages.Invalidate and
 * returns true once it returns.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class ClearCache : PluginViewAction
    {
        public const string ACTION = "clear-cache";

        public ClearCache(PluginView view)
            : base(view)
        {
            Icon = "trash-o";
            ContainsInput = false;
            IsButton = true;
            RefreshAfter = false;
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
                return "Clear Page Cache";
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
            // Invalidate is called on the whole Pages collection rather than on one page, so the
            // request needs no id.
            API.Pages.Invalidate();

            return true;
        }
    }
}

/*
 * Runs the pages API clean-up from a single button with no form. OnRequest calls API.CleanUp and
 * returns true, so the user sees success once CleanUp returns.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class CleanUp : PluginViewAction
    {
        public const string ACTION = "clean-up";

        public CleanUp(PluginView view)
            : base(view)
        {
            Icon = "paint-brush";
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
                return "Run Clean Up";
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
            // No request values are read; the clean-up acts on the pages API as a whole.
            API.CleanUp();

            return true;
        }
    }
}

/*
 * Adds a button that runs the website's datastore de-duplication and hands it the current request.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.SolriVan.Views.DatastoresView.Actions
{
    public class DeDupe : PluginViewAction
    {
        public const string ACTION = "dedupe";

        public DeDupe(PluginView view) : base(view)
        {
            Icon = "adjust";
            ContainsInput = false;
            IsButton = true;
        }

        public override string Name => ACTION;

        public override string Label => "Run DeDuper";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        { 
            // The request is passed through whole and no result is inspected, so the action always
            // returns true and never sets an error itself.
            WEBSITE.Datastores.DeDupe(req.Request);

            return true;
        }
    }
}

/*
 * Downloads one datastore, found by the request's Id, through the datastore's own Download method.
 * An unknown Id sets an error and returns false.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.SolriVan.Actions;

namespace Selmelio.Module.SolriVan.Views.DatastoresView.Actions
{
    public class ExportDatastore : Download
    {
        public const string ACTION = "export-datastore";

        public ExportDatastore(PluginView view) : base(view, "Export")
        {
            Icon = "download";
            ContainsInput = false;
            // IsButton stays false; the datastore tabs place this action in every table row
            // through FindAction.
            IsButton = false;
        }

        public override bool DownloadTo(InstanceRequest<SolriVanRequest> req)
        {
            if (!WEBSITE.Datastores.Get(req.Request.Id, out var datastore))
            {
                req.SetErrorMessage("Datastore not found. id=" + req.Request.Id);
                return false;
            }

            datastore.Download(req.Request);

            return true;
        }
    }
}

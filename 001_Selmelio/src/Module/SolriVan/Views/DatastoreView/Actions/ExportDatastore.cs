/*
 * Export button for the datastore view, built on the module's Download action. DownloadTo finds
 * the datastore by the request's app id and hands the request to Datastore.Download.
 */
using System.IO.Compression;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.DatastoreView.Actions {
	public class ExportDatastore : Selmelio.Module.SolriVan.Actions.Download {
		public const string ACTION = "export-datastore";

		public ExportDatastore(PluginView view) : base(view, "Export") {
			Icon = "download";
			ContainsInput = false;
			IsButton = true;
		}

		public override bool DownloadTo(InstanceRequest<ArgyleFoxRequest> req) {
			// The error text includes the app id, for example "Datastore not found. id=7".
			if(!WEBSITE.Datastores.Get(req.AppId, out Datastore datastore))
				{ req.SetErrorMessage("Datastore not found. id="+ req.AppId); return false; }

			datastore.Download(req.Request);
			return true;
		}

	}

}

/*
 * Two download buttons, each handing the website and the request to a report class's Download
 * method. BrokenLinksReport uses BrokenLinks and StaleContentReport uses StaleContent.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.Actions;
using Selmelio.Module.Pages3.Reports;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class BrokenLinksReport : Download
    {
        public BrokenLinksReport(PluginView view)
            : base(view, "broken-links", "Broken Links Report")
        {
            IsButton = true;
        }

        public override bool DownloadTo(InstanceRequest<ArgyleFoxRequest> req)
        {
            // Success is reported once Download returns, with no result checked here.
            Selmelio.Module.Pages3.Reports.BrokenLinks.Download(WEBSITE, req.Request);

            return true;
        }
    }

    public class StaleContentReport : Download
    {
        public StaleContentReport(PluginView view)
           : base(view, "stale-content", "Stale Content Report")
        {
            IsButton = true;
        }

        public override bool DownloadTo(InstanceRequest<ArgyleFoxRequest> req)
        {
            // The same pattern applies here: the report class writes the download and this method
            // returns true.
            Selmelio.Module.Pages3.Reports.StaleContent.Download(WEBSITE, req.Request);

            return true;
        }
    }
}

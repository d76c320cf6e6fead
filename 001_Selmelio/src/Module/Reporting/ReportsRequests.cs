/*
 * Stores report requests under reporting-report-requests, indexed by report id, and runs a cron
 * job by loading the request named in the job's settings and sending it through the job's message
 * sink.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using static Selmelio.Database.Collections.OfItems<Selmelio.Module.Reporting.ReportRequest>;

namespace Selmelio.Module.Reporting;

public class ReportsRequests : OfItemsAbstracts<ReportRequest, ReportRequest.Model>
{
    internal ReportsRequests(API api) : base(api.WEBSITE, "reporting-report-requests")
    {
        ByReportId = Lookups.CreateGroup(i => i.ReportId);
    }
    internal OfItemsLookupGroup<int> ByReportId { get; }

    internal bool OnCronJob(CronJob cronJob, out string errorMessage)
    {
        if(!cronJob.GetSettings<ReportRequest.Serializable>(out var s, out errorMessage))
        {
            return false;
        }
        // A missing request fails the job with its id in the message.
        if (!Get(s.Id, out var reportRequest)) { errorMessage = $"could not find ReportRequest id {s.Id}"; return false; }

        return reportRequest.SendTo(cronJob.Jobber.AddMessage, out errorMessage);
    }
}

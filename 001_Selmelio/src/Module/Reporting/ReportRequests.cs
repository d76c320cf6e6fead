using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting;

/// <summary>
/// The requests made for one report.
/// </summary>
public class ReportRequests : OfItemsCategory<Report, ReportRequest, ReportRequest.Model>
{
    public ReportRequests(Report report) : base(report, report.WEBSITE.ReportingAPI().Requests, ReportRequest.ReportIdKey)
    {
    }
}

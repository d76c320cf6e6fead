using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting;

/// <summary>
/// Puts the reports manager in the control panel and runs the cron jobs the reporting module
/// starts.
/// </summary>
public class Hooks : WebsiteHooks
{
    private API API => WEBSITE.ReportingAPI();

    public Hooks(iWebsite website) : base(website)
    {
    }

    [Hook(Slider.Hook)]
    public void OnCmsSlider(Slider slider) => Views.ReportsManager.View.AddTo(slider.AdminSettings);

    /// <summary>
    /// Generates and emails a report request; other cron actions are left alone.
    /// </summary>
    [Hook(CronJob.Hook)]
    public void OnCronJob(CronJob cronJob)
    {
        if (cronJob.Action != ReportRequest.CronJobAction) return;
        if (!API.Requests.OnCronJob(cronJob, out var errorMessage))
        {
            cronJob.Jobber.AddMessage(100, "Failed: " + errorMessage);
            cronJob.Jobber.SetAsFailed();
        }
    }
}

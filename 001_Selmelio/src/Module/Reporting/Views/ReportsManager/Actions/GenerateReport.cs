/*
 * Per-report action that collects the report's input and then either starts a background job or
 * hands off to a browser download. OnInvoke validates the input into a report request and records
 * that request's id in the query string under "reportrequest". OnBrowser reads that key back to
 * find the request and download it. Reports that require a cron job never redirect and only show a
 * toast message.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Reporting.Views.ReportsManager.Actions;

public class GenerateReport : RedirectedAction<Report>
{
    #region Configuration
    public const string ACTION = "GenerateReport";
    public GenerateReport( PluginView view ) : base( view, "Generate Report" )
    {
        Icon = "play";
        ContainsInput = true;
        RefreshAfter = false;
        IsButton = false;
    }
    private API API => WEBSITE.ReportingAPI();

    public override string Name => ACTION;

    #endregion

    #region Full Configuration

    public override bool OnInvoke( InstanceRequest<ArgyleFoxRequest> req, out bool redirect )
    {
        if( !API.Reports.Get( req.Id, out var report ) ) {
            redirect = false;
            req.SetErrorMessage( "Report not found" );
            return false;
        }
        if( !report.ReceiveInput( req.Request, out var data, out var errorMessage ) ) {
            redirect = false;
            req.SetErrorMessage( errorMessage );
            return false;
        }
        // The id is set before the branch so it is in the query string on both the job path and
        // the redirect path; OnBrowser looks up the request by this key.
        req.Request.QueryString[ "reportrequest" ] = data.Id.ToString();
        if( report.RequiresCronJob ) {
            redirect = false;
            if( !data.StartAsJob( req.Request, out errorMessage ) ) {
                req.SetErrorMessage( errorMessage );
                return false;
            }
            req.AddToastResponse( "The report is now being generated and will be emailed to you once it is complete." );
            return true;
        }
        // Non-job reports ask for a redirect, and OnBrowser produces the file from the stored
        // request id.
        redirect = true;
        return true;
    }
    public override Do.Input Input( InstanceRequest<ArgyleFoxRequest> req )
    {
        // When the report id is unknown, the error is set and null is returned instead of a form.
        if( !API.Reports.Get( req.Id, out var report ) ) {
            req.SetErrorMessage( "Report not found" );
            return null;
        }
        return report.GetInput();
    }
    public override bool OnBrowser( InstanceRequest<ArgyleFoxRequest> req, out string errorMessage )
    {
        if( !API.Requests.Get( req.QueryString.Get<int>( "reportrequest" ), out var reportRequest ) ) {
            errorMessage = $"ReportRequest [{req.QueryString.Get<int>( "reportrequest" )}] not found";
            return false;
        }
        return reportRequest.DownloadTo( req.Request, out errorMessage );
    }
    public override string ToHtml( string template, Report item )
    {
        // For reports that are generated immediately, the icon name in the rendered action is
        // swapped from play to download.
        if( item.RequiresCronJob ) {
            // revert to default
            return base.ToHtml( template, item );
        }
        // assume it's already downloaded
        return base.ToHtml( template, item ).DoReplace( Icon, "download" );
    }
    #endregion
}

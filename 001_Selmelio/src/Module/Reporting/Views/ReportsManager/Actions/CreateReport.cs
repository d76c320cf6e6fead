/*
 * Toolbar button that opens a form for a new report and creates the report when the form is
 * submitted. Input builds the form from the reporting API. OnRequest validates the submitted
 * values and reports any error message back; otherwise it creates the report, opens it in the
 * reporting-reports editor by its new id, and the view refreshes afterwards.
 */
namespace Selmelio.Module.Reporting.Views.ReportsManager.Actions;

using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

public class CreateReport : PluginViewAction
{
    #region Configuration

    public const string ACTION = "CreateReport";

    public CreateReport( PluginView view ) : base( view )
    {
        Icon = "plus";
        ContainsInput = true;
        RefreshAfter = true;
        IsButton = true;
    }
    private API API => WEBSITE.ReportingAPI();

    public override string Name => ACTION;
    public override string Label => "Create Report...";
    public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
    #endregion

    #region Full Configuration

    private bool OnRequest( InstanceRequest<ArgyleFoxRequest> req )
    {
        if( !Report.Model.ReceiveCreateInput( req.Request, out var data, out var errorMessage ) ) {
            req.SetErrorMessage( errorMessage );
            return false;
        }
        var report = API.Reports.Create( data );
        req.AddEditResponse( "reporting-reports", report.Id );
        return true;
    }

    public override Do.Input Input( InstanceRequest<ArgyleFoxRequest> req )
    {
        return Report.Model.GetCreateInput( API );
    }
    #endregion
}

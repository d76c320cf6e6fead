/*
 * Tab that lists every report in a table, with each row showing the report name as a bold,
 * left-aligned edit link and a Generate Report action.
 */
namespace Selmelio.Module.Reporting.Views.ReportsManager.Tabs;

using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

public class Reports : PluginViewTab<Report>
{
    #region Configuration

    public const string NAME = "Reports";
    public const string LABEL = "Reports";

    public Reports( Instance req ) : base( req, NAME, LABEL )
    {
        Icon = "calculator";
    }
    private API API => WEBSITE.ReportingAPI();

    #endregion

    #region Full Configuration

    public override void Configure()
    {
        // The source is passed as a delegate, so the list of reports is read whenever the table
        // calls it rather than once here.
        var table = AddTable( () => API.Reports.All.Values );
        table.Columns.AddEditLink<Report>( "Report", c => c.Name ).LeftTextAlignment().Bold().SetFontSize( 16 );
        table.Columns.AddAction( typeof( ReportsManager.Actions.GenerateReport ) );
    }

    #endregion
}

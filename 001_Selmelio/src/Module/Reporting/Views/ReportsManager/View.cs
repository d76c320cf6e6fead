/*
 * Registers the reports manager as a management button and configures its actions. Configure
 * always adds Generate Report, and adds Create Report only when at least one report type is not a
 * singleton. CreateInstance builds the per-request Instance with its Reports tab.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting.Views.ReportsManager;

public class View : PluginView
{
    #region Constants & Configuration
    public const string Name = "reporting-reports-manager";
    private API API => WEBSITE.ReportingAPI();
    #endregion

    #region Initialization
    public static void AddTo( SliderSection sliderSection )
    {
        // Adds a Reports button with the file-excel-o icon that opens this view by its Name.
        sliderSection.Buttons.AddManagementButton( "Reports", View.Name, "reporting-reports-label", "file-excel-o" );
    }

    public View( iWebsite website ) : base( website )
    {
    }

    public override string Module => "reporting";
    public override string Section => Name;
    public override void Configure()
    {
        if( API.Reports.Types.Values.Where( i => !i.IsSingleton() ).Any() ) {
            AddAction( new ReportsManager.Actions.CreateReport( this ) );
        }
        AddAction( new ReportsManager.Actions.GenerateReport( this ) );
    }

    public override Selmelio.Sitepages.CMS.Views.ModelViews.Instance<ArgyleFoxRequest> CreateInstance( string spid, int id, string field )
    {
        return new Instance( this, spid, id, field );
    }
    #endregion
}

/*
 * Per-request instance of the reports manager view, titled "Reports Manager" and showing a single
 * Reports tab.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting.Views.ReportsManager;

public class Instance : PluginViewInstance
{
    public Instance( View req, string spid, int id, string field ) : base( req, spid, id, field )
    {
    }

    public override void Configure()
    {
        Title = "Reports Manager";
        Tabs.Add( new ReportsManager.Tabs.Reports( this ) );
    }
}

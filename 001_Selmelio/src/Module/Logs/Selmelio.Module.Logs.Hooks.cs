/*
 * Registers three request handlers for the logs module. logs-view returns one log found by the
 * request id, or an error message if there is none. logs-fetch and logs-fetch-more pass the
 * request id to the logs API and put the resulting logs into the data slot as serializable
 * snapshots.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Logs;

public class Hooks : WebsiteHooks
{
    public Hooks( iWebsite website ) : base( website )
    {
    }
    private API API => WEBSITE.LogsAPI();

    [ArgyleFoxRequest( "logs-view" )]
    public void LogView( ArgyleFoxRequest req )
    {
        if( !API.Logs.View( req.Id, out var log ) ) {
            req.SetErrorMessage( "Log not found." );
            return;
        }
        req[ "data" ] = log;
    }
    [ArgyleFoxRequest( "logs-fetch" )]
    public void LogsFetch( ArgyleFoxRequest req )
    {
        req[ "data" ] = WEBSITE.LogsAPI().Logs.GetLatest( req.Id ).Select( l => l.ToSerializable() ).ToArray();
    }
    [ArgyleFoxRequest( "logs-fetch-more" )]
    public void LogsFetchMore( ArgyleFoxRequest req )
    {
        req[ "data" ] = WEBSITE.LogsAPI().Logs.GetMore( req.Id ).Select( l => l.ToSerializable() ).ToArray();
    }
}

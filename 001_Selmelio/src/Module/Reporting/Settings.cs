/*
 * Wraps the reporting module's settings datastore item; its editor adds no fields.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting;

public class Settings : OfItem
{
    public const string Spid = "reporting-settings";
    API API { get; }

    public Settings(API api, DatastoreItem item) : base(item)
    {
        this.API = api;
    }

    public void AddTo(Editor editor)
    {
    }
}

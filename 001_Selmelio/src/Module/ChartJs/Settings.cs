/*
 * Wraps the datastore item holding the module's settings and keeps a reference to the owning API.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.ChartJs
{
  public class Settings : OfItem
  {
    public const string Spid = "chartjs-settings";

    private API API { get; }
    public Settings(API api, DatastoreItem item) : base(item)
    {
      this.API = api;
    }

  }
}

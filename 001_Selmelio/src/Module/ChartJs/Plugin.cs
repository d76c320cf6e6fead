/*
 * Registers the chart module as a website plugin with no extra behaviour.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.ChartJs
{
  public class Plugin : Selmelio.Sitepages.CMS.Plugin
  {
    public Plugin(iWebsite website) : base(website) { }
  }
}

/*
 * Serves the module's embedded files from this assembly under /functions/modules/chartjs, using an
 * embedded map.json as the resource map and adding no page headers.
 */
using Selmelio.Sitepages.CMS;
using System.Reflection;

namespace Selmelio.Module.ChartJs
{

  public class ResourceController : EngineModuleResourceController
  {
    public const string ResourcePath = "/functions/modules/chartjs";
    public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), ResourcePath) { }

    public override bool AddPageHeaders => false;
    public override string MapResource() => "Selmelio.Module.ChartJs.Resources.map.json";

  }
}

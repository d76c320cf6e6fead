/*
 * Serves the logs module's embedded resources from this assembly under the /functions/modules/logs
 * path, resolving them through the embedded map.json manifest and adding no page headers.
 */
using Selmelio.Sitepages.CMS;
using System.Reflection;

namespace Selmelio.Module.Logs;

public class ResourceController : EngineModuleResourceController
{
    public const string ResourcePath = "/functions/modules/logs";

    public ResourceController( iWebsite website ) : base( website, Assembly.GetExecutingAssembly(), ResourcePath )
    {
    }
    public override bool AddPageHeaders => false;
    public override string MapResource()
    {
        return "Selmelio.Module.Logs.Resources.map.json";
    }
}

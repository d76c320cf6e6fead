using System.Reflection;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Search
{
    /// <summary>
    /// Serves the search module's resources, such as the keyword page's container.
    /// </summary>
    public class ResourceController : EngineModuleResourceController
    {
        public const string ResourcePath = "/functions/modules/search";

        public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), ResourcePath)
        {
        }

        public override string MapResource() => "Selmelio.Module.Search.Resources.map.json";
    }
}

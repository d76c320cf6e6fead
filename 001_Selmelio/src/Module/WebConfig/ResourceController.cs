/*
 * Serves embedded resources from this assembly under the webconfig resource path, uses the
 * embedded map.json resource as its map, and turns page headers off.
 */
using System.Reflection;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.WebConfig
{
    public class ResourceController : EngineModuleResourceController
    {
        public const string Module = "WebConfig";
        public const string ResourcePath = "/functions/modules/webconfig";
        /// <summary>
        /// Full path of the model JSON file inside the resource path.
        /// </summary>
        public const string ModelPath = "/functions/modules/webconfig/model/webconfig.json";
        
        public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), $"{ResourcePath}") 
        {
        }
        public override bool AddPageHeaders => false;
        public override string MapResource() => "Selmelio.Module.WebConfig.Resources.map.json"; 
    }
}

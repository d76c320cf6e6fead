/*
 * Serves embedded resources from this assembly under the notifications resource path, uses the
 * embedded map.json resource as its map, and adds no page headers.
 */
using System.Reflection;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Notifications
{
    public class ResourceController : EngineModuleResourceController
    {
        public const string ResourcePath = "/functions/modules/notifications";
        
        public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), $"{ResourcePath}") 
        {
        }
        public override bool AddPageHeaders => false;
        public override string MapResource() => "Selmelio.Module.Notifications.Resources.map.json"; 
    }
}

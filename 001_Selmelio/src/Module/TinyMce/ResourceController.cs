/*
 * Serves the TinyMCE module's embedded resources from this assembly under
 * /functions/modules/tinymce. It finds files through the embedded map.json resource and adds no
 * page headers.
 */
using Selmelio.Sitepages.CMS;
using System.Reflection;

namespace Selmelio.Module.TinyMce
{
    public class ResourceController : EngineModuleResourceController
    {
        /// <summary>
        /// Hooks prefixes this path to request URLs, so resource names must sit under it.
        /// </summary>
        public const string ResourcePath = "/functions/modules/tinymce";

        public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), ResourcePath) { }

        public override bool AddPageHeaders { get { return false; } }

        public override string MapResource()
        {
            return "Selmelio.Module.TinyMce.Resources.map.json";
        }
    }
}

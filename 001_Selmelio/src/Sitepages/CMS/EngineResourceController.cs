/*
 * Registers the executing assembly's resources under the /engine path, names the map.json resource
 * that maps them, and turns off added page headers.
 */
namespace Selmelio.Sitepages.CMS
{
    using System.Reflection;

    public class EngineResourceController : ResourceController
    {
        public const string ResourcePath = "/engine";

        public EngineResourceController(iWebsite website)
            : base(website, Assembly.GetExecutingAssembly(), ResourcePath)
        { }

        public override string MapResource()
        {
            return "Selmelio.Resources.map.json";
        }

        public override bool AddPageHeaders
        {
            get
            {
                return false;
            }
        }
    }
}

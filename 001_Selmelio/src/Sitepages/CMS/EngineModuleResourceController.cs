/*
 * Abstract resource controller that forwards website, assembly and path to its base; the internal
 * constructor restricts which code can derive from it.
 */
using Microsoft.AspNetCore.Http;

namespace Selmelio.Sitepages.CMS
{
    public abstract class EngineModuleResourceController : ResourceController
    {
        internal EngineModuleResourceController(iWebsite website, System.Reflection.Assembly assembly, string path)
            : base(website, assembly, path)
        {
        }
    }
}

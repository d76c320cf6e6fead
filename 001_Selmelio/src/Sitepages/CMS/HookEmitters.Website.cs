/*
 * Binds hook emitters to the website and makes them scan the assemblies the application's plugins
 * have loaded.
 */
using System.Collections.Generic;
using System.Reflection;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
    public class HookEmitters : HookEmitters<Website>
    {
        public HookEmitters(Website website) : base(website)
        {
        }
        public override IEnumerable<Assembly> AssembliesGetter()
        {
            return Application.Plugins.Assemblies;
        }
    }
}

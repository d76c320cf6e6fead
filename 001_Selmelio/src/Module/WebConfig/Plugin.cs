/*
 * Registers the WebConfig module as a CMS plugin with no added behavior.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.WebConfig
{
    public class Plugin : Selmelio.Sitepages.CMS.Plugin
    {
        public Plugin(iWebsite website) : base(website)
        {
        }
    }
}

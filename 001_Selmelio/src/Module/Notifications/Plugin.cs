/*
 * Registers the Notifications module as a CMS plugin with no added behavior.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Notifications
{
    public class Plugin : Selmelio.Sitepages.CMS.Plugin
    {
        public Plugin(iWebsite website) : base(website)
        {
        }
    }
}

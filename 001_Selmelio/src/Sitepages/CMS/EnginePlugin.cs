/*
 * Concrete engine Plugin that only passes the website to the base class.
 */
namespace Selmelio.Sitepages.CMS
{
    using System.Collections.Concurrent;

    public class EnginePlugin : Plugin
    {
        public EnginePlugin(iWebsite website) : base(website)
        {
        }
    }
}

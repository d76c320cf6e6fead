/*
 * Plugin class that only passes the website to its base.
 */
namespace Selmelio.Module.APIServer
{
	public class Plugin : Sitepages.CMS.Plugin
	{
		public Plugin(Sitepages.CMS.iWebsite website) : base(website) { }
	}
}

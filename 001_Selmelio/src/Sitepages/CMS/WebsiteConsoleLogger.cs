/*
 * Console logger for a website that adds nothing to its base class.
 */
namespace Selmelio.Sitepages.CMS
{
	public class WebsiteConsoleLogger : ConsoleLogger
	{
		public WebsiteConsoleLogger(iWebsite website, object instance) : base(website, instance)
		{
		}
	}
}

/*
 * Registers the plug-in with its website and adds no behaviour of its own.
 */
using Selmelio.Database;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;

namespace PlcServer
{
	public class Plugin : Selmelio.Sitepages.CMS.Plugin
	{
		public Plugin(iWebsite website) : base(website)
		{
		}
	}
}

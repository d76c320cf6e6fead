/*
 * Abstract base that connects Pages3 plugins to the CMS plugin base class.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
	public abstract class Plugin : Sitepages.CMS.Plugin
	{
		public Plugin(Sitepages.CMS.iWebsite website) : base(website)
		{

		}

		public void AddSectionsController()
		{
		}
	}
}

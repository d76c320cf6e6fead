/*
 * On first run, installs the page containers and then compiles page scripts if they need it.
 */
namespace Selmelio.Module.Pages3
{
	public class PagesPlugin : Plugin
	{
		public PagesPlugin(Sitepages.CMS.iWebsite website) : base(website)
		{

		}

		public override void OnFirstRun()
		{
			WEBSITE.PagesAPI().InstallPageContainers();
			WEBSITE.PagesAPI().Pages.CompileJavascriptsIfNecessary();
		}
	}
}

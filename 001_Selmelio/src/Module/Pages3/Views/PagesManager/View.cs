/*
 * Registers the pages manager view under module pages3 and section pages-manager. AddTo puts its
 * management button on a slider section, Configure registers ten actions, and CreateInstance
 * builds the tabbed Instance for each request.
 */
using Selmelio.Database;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.Pages3.Views.PagesManager.Actions;

namespace Selmelio.Module.Pages3.Views.PagesManager
{
	public class View : PluginView
	{
		public const string	Name = "pages-manager";

		public static void AddTo(SliderSection sliderSection)
		{		
			sliderSection.Buttons.AddManagementButton("Pages Manager", View.Name, "pages3-label", "chrome");
		}

		public View(Selmelio.Sitepages.CMS.iWebsite website) : base(website)
		{

		}

		public override string Module 	=>  "pages3";

		public override string Section	=>	Name;

		public override void Configure()
		{
			AddAction(new ClearCache(this));
			AddAction(new BrokenLinksReport(this));
			AddAction(new StaleContentReport(this));
			AddAction(new CleanUp(this));
			AddAction(new CreatePage(this));
			AddAction(new CreateTemplate(this));		
			AddAction(new GenerateSlugs(this));		
			// This EditSlug resolves through the PagesManager.Actions using directive to the
			// subclass that sets IsButton to false.
			AddAction(new EditSlug(this));		
			AddAction(new CreateRedirect(this));
			AddAction(new ImportRedirects(this));			
		}

		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
		{
			return new Instance(this, spid, id, field);
		}

	}

}

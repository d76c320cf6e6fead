/*
 * Defines the "library-sections-manager" plugin view in the pages3 module, configured with the
 * Install and CleanUp actions, plus a static helper that adds its management button to a slider
 * section. CreateInstance returns an Instance whose Configure sets the title and adds the
 * container library tab.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using static HtmlAgilityPack.HtmlEntity;

namespace Selmelio.Module.Pages3.Views.LibrarySectionsManager
{
	public class View : PluginView
	{
		public const string Name = "library-sections-manager";

		public View(iWebsite website) : base(website)
		{
		}

		public override string Module { get; } = "pages3";

		public override string Section { get; } = Name;

		public static void AddTo(SliderSection sliderSection)
        {
			// The button is given View.Name, the same string the view returns as its Section.
			sliderSection.Buttons.AddManagementButton("Page Containers Manager", View.Name, "container-library-label", "dashboard");
		}
		public override void Configure()
		{
			AddAction(new Actions.Install(this));
			AddAction(new Actions.CleanUp(this));
		}

        public override Selmelio.Sitepages.CMS.Views.ModelViews.Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(this, spid, id, field);
        }
    }

	public class Instance : PluginViewInstance
	{
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
		{

		}

		public override void Configure()
		{
			Title = "Container Library Manager";
			Tabs.Add(new Tabs.LibraryContainers(this));
		}
	}
}

/*
 * Defines the pages3 "pages3-visitors-manager" plugin view for website analytics, which has a
 * ViewHistory action, plus a helper that adds its management button to a slider section. Each
 * instance shows the Analytics, Browsers, OperatingSystems and Visitors tabs in that order.
 */
using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.Pages3.Views.VisitorsManager
{
	public class View : PluginView
	{
		public const string Name = "pages3-visitors-manager";

		public View(iWebsite website) : base(website)
		{
		}

		public override string Module { get; } = "pages3";

		public override string Section { get; } = Name;

		public static void AddTo(SliderSection sliderSection)
		{
			// The button receives View.Name, the same string the view also returns as its Section.
			sliderSection.Buttons.AddManagementButton("Website Analytics", View.Name, "pages3-visitors-label", "area-chart");
		}
		public override void Configure()
		{
			AddAction(new Actions.ViewHistory(this));
		}

		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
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
			Title = "Website Analytics";
			Tabs.Add(new Tabs.Analytics(this));
			Tabs.Add(new Tabs.Browsers(this));
			Tabs.Add(new Tabs.OperatingSystems(this));
			Tabs.Add(new Tabs.Visitors(this));
		}
	}
}

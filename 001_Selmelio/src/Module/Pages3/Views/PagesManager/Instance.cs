/*
 * Builds the pages manager's per-request instance: it sets the title and adds four tabs in this
 * order, Pages, Redirects, Templates and 404s.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Views.PagesManager.Tabs;

namespace Selmelio.Module.Pages3.Views.PagesManager
{
	public class Instance : PluginViewInstance
	{
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
		{ }

		public override void Configure()
		{
			Title = "Pages Manager";
			Tabs.Add(new Tabs.Pages(this));
			Tabs.Add(new Tabs.Redirects(this));
			Tabs.Add(new Tabs.Templates(this));
			Tabs.Add(new Tabs.f404s(this));
		}
	}

}

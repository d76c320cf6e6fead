using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Views.PagesManager.Tabs;
using Selmelio.Sitepages.CMS.Renderer.Html.Static.Bootstrap3;

namespace Selmelio.Module.Pages3.Views.PagesManager
{
	/// <summary>
	/// Tabs are shown in the order they are added here.
	/// </summary>
	public class Instance : PluginViewInstance
	{
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
		{ }

		public override void Configure()
		{
			Title = "Pages Manager";
			Tabs.Add(new Pages(this));
			Tabs.Add(new Redirects(this));
			Tabs.Add(new Templates(this));
			Tabs.Add(new f404s(this));
		}
	}

}

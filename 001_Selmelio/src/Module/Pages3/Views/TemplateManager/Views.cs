/*
 * Defines the pages3 "pages-template-manager" plugin view, which adds no actions. Each instance
 * looks up the template given by its AppId and, when one is found, shows its name as the title
 * along with a Sections tab for it.
 */
using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.Pages3.Views.TemplateManager
{
	public class View : PluginView
	{
		public View(iWebsite website) : base(website)
		{
		}

		public override string Module { get; } = "pages3";

		public override string Section { get; } = "pages-template-manager";

		public override void Configure()
		{
		}

		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
		{
			var instance = new Instance(this, spid, id, field);
			return instance;
		}
	}

	public class Instance : PluginViewInstance
	{
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
		{
		}

		public API API => WEBSITE.PagesAPI();

		public override void Configure()
		{
			// When no template matches AppId, the instance is left with no title, subtitle or
			// tabs.
			if (API.Templates.Get(this.AppId, out var template))
			{
				Title = template.Name;
				SubTitles.Add("Page Template Manager");
				Tabs.Add(new Tabs.Sections(this, template));
			}
		}
	}
}

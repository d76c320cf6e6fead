/*
 * Builds the page manager screen for one page. Configure loads the page by AppId, titles the
 * screen with its slug and shows its name and a fixed subtitle. It then adds five tabs, each given
 * this instance and the page.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Views.PageManager.Tabs;

namespace Selmelio.Module.Pages3.Views.PageManager
{
    public class Instance : Selmelio.Module.SolriVan.PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field)
            : base(view, spid, id, field)
        {
        }

        public API API
        {
            get
            {
                return WEBSITE.PagesAPI();
            }
        }

        public override void Configure()
        {
            Page page;

            // When no page matches AppId, Configure adds no title, subtitles or tabs.
            if (API.Pages.Get(AppId, out page))
            {
                Title = page.Slug;

                SubTitles.Add("<h1>" + page.Name + "</h1>");
                SubTitles.Add("Page Manager");

                // Each tab receives the same loaded page object, so all five work on one lookup of
                // it.
                Tabs.Add(new Tabs.PageSections(this, page));
                Tabs.Add(new Tabs.Pages(this, page));
                Tabs.Add(new SearchTerms(this, page));
                Tabs.Add(new Tabs.Page301s(this, page));
                Tabs.Add(new LinkedItems(this, page));
            }
        }
    }
}

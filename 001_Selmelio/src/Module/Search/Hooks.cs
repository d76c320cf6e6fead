using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using System.Threading.Tasks;

namespace Selmelio.Module.Search
{
    /// <summary>
    /// Connects the search module to the site: the search of the site's searcher scripts, the
    /// search page, the editor of the search settings and the manager's control-panel button.
    /// </summary>
    public class Hooks : WebsiteHooks
    {
        public const string SearchAction = "search";
        public const string SearchPageAction = "search-page-html";

        private API API => WEBSITE.SearchAPI();

        public Hooks(iWebsite website) : base(website)
        {
        }

        /// <summary>
        /// /remote/?action=search&amp;page=N with the posted term, vars, filterdata and perpage.
        /// </summary>
        [WebsiteRequest(SearchAction)]
        public Task OnSearch(WebsiteRequest req) => API.Searchers.OnSearch(req);

        /// <summary>
        /// The search page (Settings.Slug), made when missing.
        /// </summary>
        [WebsiteRequest(SearchPageAction)]
        public async Task OnSearchPage(WebsiteRequest req) => req.SendHtml(await API.Settings.Page.ToHtml());

        [Editor(Settings.Spid)]
        public void OnSettings(Editor editor) => API.Settings.AddTo(editor);

        [Hook("cms-slider")]
        public void OnCmsSlider(Slider slider) =>
            slider.AdminSettings.Buttons.AddManagementButton("Searches Manager", Views.SearchesManager.View.Name, Settings.Spid, "search");
    }
}

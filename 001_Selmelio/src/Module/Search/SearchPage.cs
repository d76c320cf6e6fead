/*
 * Page type for the search module; it takes the pages API from the given search API's website and
 * adds no behaviour.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Pages3;

namespace Selmelio.Module.Search
{
    public class SearchPage : Page
    {
        public SearchPage(API api, DatastoreItem datastoreItem) : base(api.WEBSITE.PagesAPI(), datastoreItem)
        {
        }
    }
}

/*
 * Publishes keyword virtual pages under /keywords/. It passes the search API's Keywords collection
 * and its BySlug lookup to the base controller, so published pages and request lookups use the
 * same slugs.
 */
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Search
{
    public class KeywordsPageController : VirtualPageController<Keyword>
    {
        public KeywordsPageController(DatastoreItem datastoreItem) : base(datastoreItem, Keyword.BaseSlug, datastoreItem.WEBSITE.SearchAPI().Keywords, datastoreItem.WEBSITE.SearchAPI().Keywords.BySlug, "pageid")
        {
        }
    }
}

/*
 * Registers the datastore collection of WebsiteSearch items under the "search-website-searches"
 * identifier for the API's website, with CreateInstance turning each stored record into a
 * WebsiteSearch.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Database.Collections;
using Selmelio.Core;
using System.ComponentModel.DataAnnotations;
using static Selmelio.Core.NumberExtensions;

namespace Selmelio.Module.Search
{
    public class WebsiteSearches : OfItems<WebsiteSearch, WebsiteSearch.Model>
    {
        public const string Spid = "search-website-searches";
        public WebsiteSearches(API api) : base(api.WEBSITE, Spid)
        {
        }
        public override WebsiteSearch CreateInstance(DatastoreItem datastoreItem)
        {
            return new WebsiteSearch(datastoreItem);
        }
    }
}

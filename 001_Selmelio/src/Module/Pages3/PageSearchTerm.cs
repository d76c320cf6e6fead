/*
 * Wraps a stored search-term item that points to a page through its "pageid" key. The nested Model
 * builds the data for a new term from a Page, writing the page id, active flag and name under
 * those JSON keys.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3
{
    public class PageSearchTerm : Selmelio.Sitepages.CMS.OfItem
    {
        public const string Spid = "pages-searchterms";
        public const string PageIdKey = "pageid";

        public PageSearchTerm(DatastoreItem item) : base(item)
        {
        }

        public int PageId => Data.Get<int>(PageIdKey);

        public class Model : OfItemData<PageSearchTerm>
        {
            public Model(Page page)
            {
                PageId = page.Id;
            }

            /// <summary>
            /// Has no setter, so the id is fixed from the page at construction. It shares PageIdKey
            /// with the PageId reader above so both use the same field.
            /// </summary>
            [JsonProperty(PageIdKey)] public int PageId { get; }

            [JsonProperty("active")] public bool? IsEnabled { get; set; }

            [JsonProperty("name")] public string Name { get; set; }
        }
    }
}

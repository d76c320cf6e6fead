using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Collections.Generic;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// An old address that is redirected permanently to a page. The name holds the old slug, such
    /// as "/old-about/", and "pageid" the page it leads to.
    /// </summary>
    public class Page301 : OfItem
    {
        public const string Spid = "pages-301s";

        public Page301(DatastoreItem item) : base(item)
        {
        }

        public int PageId => Data.Get<int>("pageid");
    } // Page301

    /// <summary>
    /// The 301 redirects of every page.
    /// </summary>
    public class Pages301s : OfItems<Page301>
    {
        public Pages301s(API api) : base(api.WEBSITE, Page301.Spid)
        {
        }

        public override Page301 CreateInstance(DatastoreItem datastoreItem) => new Page301(datastoreItem);
    } // Pages301s

    /// <summary>
    /// The 301 redirects that lead to one page.
    /// </summary>
    public class Page301s : OfItemsCategory<Page, Page301>
    {
        public Page301s(Page page) : base(page, page.API.Pages.Page301s, r => r.PageId, (data, pageId) => data["pageid"] = pageId.ToString())
        {
        }
    } // Page301s
}

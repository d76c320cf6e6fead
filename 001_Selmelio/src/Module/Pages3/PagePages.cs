using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The child pages of one page: the pages whose "rootid" is the page's id.
    /// </summary>
    public class PagePages : OfItemChildren<Page, Page, Page.Model>
    {
        public PagePages(Page page) : base(page, page.API.Pages, "rootid", page.API.Pages.ByParentId)
        {
        }

        private API API => Parent.API;

        private object GetOrCreateLocker = new object();

        /// <summary>
        /// A new child always gets this page as its parent.
        /// </summary>
        protected override void SetParentId(Page.Model model, int key)
        {
            model.ParentId = key;
        }

        /// <summary>
        /// Gets the child linked to the item, or else the child at the clean url, and makes sure
        /// it is at that clean url and linked to the item; creates the child when neither exists.
        /// </summary>
        public Page GetOrCreateOrUpdate(string cleanUrl, string spid, int itemId)
        {
            lock (GetOrCreateLocker)
            {
                var page = All.Where(p => p.LinkedItems.Contains(spid, itemId)).OrderBy(p => p.Id).FirstOrDefault()
                    ?? All.Where(p => p.CleanUrl.IsSameAs(cleanUrl)).OrderBy(p => p.Id).FirstOrDefault();

                if (page == null)
                {
                    return Create(new Page.Model(Parent)
                    {
                        Name = cleanUrl.DoReplace("-", " "),
                        CleanUrl = cleanUrl,
                        Slug = Parent.Slug + cleanUrl + "/",
                        IsEnabled = true,
                        SPID = spid,
                        ItemId = itemId,
                    });
                }

                if (page.CleanUrl != cleanUrl && !page.Path.IsCleanUrlLocked)
                {
                    page.Path.CleanUrl = cleanUrl;
                    page.Path.Generate(out _);
                    API.Pages.Lookups.OnUpdate(page);
                }

                page.LinkedItems.GetOrCreate(spid, itemId);
                return page;
            }
        }
    } // PagePages
}

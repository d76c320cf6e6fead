using Selmelio.Core;
using System.Collections.Generic;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The address of a page: its clean url (the last segment, such as "team") and its slug (the
    /// full path, such as "/about/team/"), which is the parent's slug plus the clean url.
    /// </summary>
    public class PagePath
    {
        private const string CleanUrlKey = "cleanurl";
        private const string SlugKey = "slug";
        private const string CleanUrlLockedKey = "cleanurllocked";

        public PagePath(Page page)
        {
            Page = page;
        }

        private Page Page { get; }

        /// <summary>
        /// The stored clean url, or the last segment of the slug when none is stored.
        /// </summary>
        public string CleanUrl
        {
            get => Page.Data.Get(CleanUrlKey).OrDefault(new Slug(Page.Slug).CleanUrl);
            set
            {
                Page.DatastoreItem.Update(CleanUrlKey, value);
                Page.InvalidateHtml();
            }
        }

        public string Slug
        {
            set
            {
                Page.DatastoreItem.Update(SlugKey, value);
                Page.InvalidateHtml();
            }
        }

        /// <summary>
        /// A locked clean url is never replaced by one made from the page name.
        /// </summary>
        public bool IsCleanUrlLocked => Page.Data.Get<bool>(CleanUrlLockedKey);

        /// <summary>
        /// Rebuilds the slug of the page and, below it, of every descendant. The home page and a
        /// page without a parent keep their own slug; a page without a clean url takes one made
        /// from its name.
        /// </summary>
        public bool Generate(out string errorMessage)
        {
            return Generate(new HashSet<int>(), out errorMessage);
        }

        private bool Generate(HashSet<int> visited, out string errorMessage)
        {
            // A page reached twice means the parent ids form a loop.
            if (!visited.Add(Page.Id))
            {
                errorMessage = $"Page {Page.Id} ({Page.Slug}) is its own ancestor.";
                return false;
            }

            var slug = Page.Slug;
            var parent = Page.Parent;

            if (parent != null)
            {
                var cleanUrl = CleanUrl;
                if (cleanUrl.IsEmpty())
                {
                    cleanUrl = Page.Name.ToSlug();
                    if (cleanUrl.IsEmpty())
                    {
                        cleanUrl = Page.Id.ToString();
                    }
                    CleanUrl = cleanUrl;
                }

                slug = new Slug(parent.Slug + cleanUrl).Value;
            }
            else if (slug.IsEmpty())
            {
                slug = Pages.HomeSlug;
            }

            if (slug != Page.Slug)
            {
                Slug = slug;
                Page.API.Pages.Lookups.OnUpdate(Page);
            }

            foreach (var child in Page.Children.All)
            {
                if (child.Id == Page.Id)
                {
                    continue;
                }

                if (!child.Path.Generate(visited, out errorMessage))
                {
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }
    } // PagePath
}

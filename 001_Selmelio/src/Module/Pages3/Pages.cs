using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// All pages of the site. They are the items of the "pages3" datastore (table "sitepages"),
    /// arranged in a tree by "rootid" and addressed by their full slug, such as "/about/team/".
    /// </summary>
    public class Pages : OfItems<Page, Page.Model>
    {
        public const string HomeSlug = "/";

        /// <summary>
        /// The site skeleton used when a page's scaffolding has no template. It holds the
        /// placeholders that <see cref="Page"/> fills.
        /// </summary>
        public static string DefaultTemplate { get; set; } =
            "<!DOCTYPE html>\n<html>\n<head>\n{headers}\n{page-head-tags}\n</head>\n<body class=\"{class}\">\n{data}\n{headers-js}\n</body>\n</html>";

        public Pages(API api) : base(api.WEBSITE, GetOrCreateDatastore(api.WEBSITE))
        {
            API = api;
            LookUp = Lookups.Create(p => p.Slug);
            ByParentId = Lookups.CreateGroup(p => p.ParentId);
            _Sections = ApplicationExtensions.GetLazy(() => new PagesSections(API));
            _Page301s = ApplicationExtensions.GetLazy(() => new Pages301s(API));
            _SearchTerms = ApplicationExtensions.GetLazy(() => new PagesSearchTerms(API));
            _Controllers = ApplicationExtensions.GetLazy(ControllersGetter);
            _Headers = new Cached<HeadTagBuilder>(() => new HeadTagBuilder(WEBSITE));
        }

        /// <summary>
        /// The pages datastore keeps the historic table name "sitepages", so it is created with
        /// that table before the collection binds to it.
        /// </summary>
        private static string GetOrCreateDatastore(iWebsite website)
        {
            website.Datastores.GetOrCreate(new Datastore.Model { Name = Page.Spid, DatabaseTable = Page.Table, Label = "Pages" });
            return Page.Spid;
        }

        public API API { get; }

        public override Page CreateInstance(DatastoreItem datastoreItem) => new Page(API, datastoreItem);

        #region Lookups

        /// <summary>
        /// Pages by their full slug.
        /// </summary>
        public OfItemsLookup<string> LookUp { get; }

        /// <summary>
        /// Pages grouped by the id of their parent page.
        /// </summary>
        internal OfItemsLookupGroup<int> ByParentId { get; }

        public void InvalidateLookUps()
        {
            LookUp.Invalidate();
            ByParentId.Invalidate();
        }

        #endregion

        #region Collections

        private Lazy<PagesSections> _Sections { get; }
        /// <summary>
        /// The sections of every page.
        /// </summary>
        public PagesSections Sections => _Sections.Value;

        private Lazy<Pages301s> _Page301s { get; }
        /// <summary>
        /// The 301 redirects of every page.
        /// </summary>
        public Pages301s Page301s => _Page301s.Value;

        private Lazy<PagesSearchTerms> _SearchTerms { get; }
        /// <summary>
        /// The search terms of every page.
        /// </summary>
        public PagesSearchTerms SearchTerms => _SearchTerms.Value;

        private Lazy<VirtualPageControllers> _Controllers { get; }
        /// <summary>
        /// The controllers of the virtual pages, which give items of other modules their own
        /// clean urls.
        /// </summary>
        public VirtualPageControllers Controllers => _Controllers.Value;

        /// <summary>
        /// The registry is started when it is first used, so the base slugs of its controllers are
        /// kept out of the page search from then on.
        /// </summary>
        private VirtualPageControllers ControllersGetter()
        {
            var controllers = new VirtualPageControllers(WEBSITE);
            controllers.Start();
            return controllers;
        }

        #endregion

        #region Get

        /// <summary>
        /// The root of the page tree, at slug "/"; it is created when missing.
        /// </summary>
        public Page Home => GetOrCreate(HomeSlug);

        /// <summary>
        /// The pages that take part in site-wide work such as searching: the enabled pages not
        /// excluded from syncing.
        /// </summary>
        public IEnumerable<Page> Syncable => All.Values.Where(p => p.IsEnabled && !p.IsExcludedFromSync);

        /// <summary>
        /// Gets the page by its id, or else the page linked to the given item.
        /// </summary>
        public bool Get(int pageId, string spid, int itemId, out Page page)
        {
            if (pageId > 0 && Get(pageId, out page))
            {
                return true;
            }

            page = All.Values.Where(p => p.LinkedItems.Contains(spid, itemId)).OrderBy(p => p.Id).FirstOrDefault();
            return page != null;
        }

        /// <summary>
        /// The slug of the page, or an empty string when there is no such page.
        /// </summary>
        public string Slug(int pageId)
        {
            if (Get(pageId, out var page))
            {
                return page.Slug;
            }
            return string.Empty;
        }

        private object GetOrCreateLocker = new object();

        /// <summary>
        /// Gets the page at the slug, creating it, and any missing parent, when absent. For
        /// example "/about/team" creates "/about/" first when it does not exist.
        /// </summary>
        public Page GetOrCreate(string slug)
        {
            var path = new Slug(slug);

            if (LookUp.TryGetValue(path.Value, out var page))
            {
                return page;
            }

            // The lookup is repeated under the lock, so two threads that both missed do not both
            // create the page.
            lock (GetOrCreateLocker)
            {
                if (LookUp.TryGetValue(path.Value, out page))
                {
                    return page;
                }

                if (path.IsHome)
                {
                    return Create(new Page.Model(HomeSlug) { Name = "Home", CleanUrl = string.Empty, ParentId = 0, IsEnabled = true });
                }

                var parent = GetOrCreate(path.Parent.Value);

                return Create(new Page.Model(parent)
                {
                    Name = path.CleanUrl.DoReplace("-", " "),
                    CleanUrl = path.CleanUrl,
                    Slug = path.Value,
                    IsEnabled = true,
                });
            }
        }

        /// <summary>
        /// Gets or creates the page at the slug and links the item to it.
        /// </summary>
        public Page GetOrCreate(Slug slug, string spid, int itemId)
        {
            var page = GetOrCreate(slug.Value);

            if (!spid.IsEmpty() && itemId > 0)
            {
                page.LinkedItems.GetOrCreate(spid, itemId);
            }

            return page;
        }

        #endregion

        #region Create

        /// <summary>
        /// Fills what the model leaves out: the clean url from the slug or the name, and the slug
        /// from the parent's slug and the clean url. The library sections listed in the model are
        /// added to the new page.
        /// </summary>
        public override Page Create(Page.Model model)
        {
            if (model.CleanUrl.IsEmpty() && !model.Slug.IsEmpty() && model.Slug != HomeSlug)
            {
                model.CleanUrl = new Slug(model.Slug).CleanUrl;
            }

            if (model.CleanUrl.IsEmpty() && !model.Name.IsEmpty())
            {
                model.CleanUrl = model.Name.ToSlug();
            }

            if (model.Slug.IsEmpty() && model.ParentId.HasValue && model.ParentId.Value > 0 && Get(model.ParentId.Value, out var parent))
            {
                model.Slug = parent.Slug + model.CleanUrl + "/";
            }

            if (!model.Slug.IsEmpty())
            {
                model.Slug = new Slug(model.Slug).Value;
            }

            var page = base.Create(model);
            if (page == null)
            {
                return null;
            }

            if (model.PageSections != null)
            {
                foreach (var librarySectionModel in model.PageSections)
                {
                    if (API.LibrarySections.Get(librarySectionModel, out var librarySection))
                    {
                        page.PageSections.GetOrCreate(librarySection);
                    }
                }
            }

            // The parent's children array is cached, so it is rebuilt to show the new page.
            if (page.Parent != null)
            {
                page.Parent.Children.InvalidateArrays();
            }

            return page;
        }

        #endregion

        #region Maintenance

        /// <summary>
        /// Removes duplicate slugs and gives parentless pages a parent.
        /// </summary>
        public void DeDupe()
        {
            new PagesDeDuper(API).DeDupe((pct, text) => Logger.Important($"{pct}% {text}"));
        }

        /// <summary>
        /// Rebuilds the slug of every page from its parent's slug and its clean url, starting at
        /// the home page and at every page that has no parent.
        /// </summary>
        public void RegenerateSlugs()
        {
            var home = Home;
            if (!home.Path.Generate(out var errorMessage))
            {
                Logger.Important("Regenerating slugs failed: " + errorMessage);
            }

            foreach (var page in All.Values.Where(p => p.Id != home.Id && p.Parent == null).ToArray())
            {
                if (!page.Path.Generate(out errorMessage))
                {
                    Logger.Important($"Regenerating the slugs under page {page.Id} failed: {errorMessage}");
                }
            }

            InvalidateLookUps();
        }

        #endregion

        #region Output

        private Cached<HeadTagBuilder> _Headers { get; }
        /// <summary>
        /// The head markup (title, meta tags, stylesheets and scripts) shared by every page.
        /// </summary>
        public HeadTagBuilder Headers => _Headers.Value;

        /// <summary>
        /// The HTML skeleton the page is rendered into: the template of the page's scaffolding,
        /// or <see cref="DefaultTemplate"/> when that is empty.
        /// </summary>
        public string TemplateFor(IPage page)
        {
            var layoutId = page is Page p ? p.LayoutId : 0;
            var template = API.Scaffoldings.Get(layoutId)?.ToHtml();
            return template.OrDefault(DefaultTemplate);
        }

        /// <summary>
        /// Drops the cached output of every page, their pre-rendered files and the shared head
        /// markup, so the next request renders again.
        /// </summary>
        public void Invalidate()
        {
            API.ClearLiveSiteCache();

            if (IsValueCreated)
            {
                foreach (var page in All.Values.ToArray())
                {
                    page.Invalidate();
                }
            }

            Headers.Invalidate();

            foreach (var callback in Page.Hooks.OnInvalidate)
            {
                callback();
            }
        }

        /// <summary>
        /// Deletes the merged script bundle and rebuilds the head markup, which compiles the
        /// bundle again.
        /// </summary>
        public void InvalidateJavascripts()
        {
            JavascriptBuilder.Invalidate(WEBSITE);
            Headers.Invalidate();
        }

        public bool CompileJavascripts(out string errorMessage) => Headers.Javascripts.CompileJavascripts(out errorMessage);

        public void CompileJavascriptsIfNecessary() => Headers.Javascripts.CompileJavascriptsIfNecessary();

        /// <summary>
        /// Writes the site stylesheet and the merged script bundle when they are missing.
        /// </summary>
        public void WriteMinifiedsIfNecessary()
        {
            API.StyleOverrides.WriteIfNecessary();
            CompileJavascriptsIfNecessary();
        }

        #endregion
    } // Pages
}

using Selmelio.Core;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Searches pages
    /// </summary>
    public class PagesSearcher : Searcher<Page>
    {
        #region Configuration

        /// <summary>
        /// Indicates whether or not the searcher will search the pages. Default is true.
        /// </summary>
        public static bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Starts with "/404/" so error pages never appear in results. Entries are only ever added,
        /// and a ConcurrentBag allows duplicates, which are harmless because matching is by prefix.
        /// </summary>
        private static ConcurrentBag<string> SlugsToIgnore { get; } = new() { "/404/" };

        /// <summary>
        /// Prevents the searcher from searching a particular kind of page. For example, all pages starting with "/api/" can be excluded from the searcher results.
        /// </summary>
        /// <param name="slug">The partial slug of pages to exlcude from search results, for example "/api/".</param>
        public static void AddSlugToIgnore(string slug)
        {
            // Adding a prefix changes which pages are searchable, so the cached page list is
            // invalidated at once. Before any searcher is constructed _Current is null and there
            // is nothing to invalidate.
            SlugsToIgnore.Add(slug);
            _Current?.Invalidate();
        }

        #endregion Configuration

        #region Constructors

        /// <summary>
        /// Searches pages
        /// </summary>
        /// <param name="website">The website instance.</param>
        public PagesSearcher(iWebsite website) : base(website, "Pages")
        {
            // The tile template is read from resources only on first use, then reused for every
            // page.
            _TileTemplate = ApplicationExtensions.GetLazy(() => API.WEBSITE.RESOURCES.Text("/functions/modules/pages3/templates/searcher-tile.html"));
            // Remembers the most recent instance so the static AddSlugToIgnore can invalidate its
            // cache. A later constructor replaces the reference.
            _Current = this;
            // A page that is created, updated or deleted drops the page list.
            API.Pages.Subscribe(new OfItemOnCrud<Page>(p => Invalidate(), p => Invalidate(), ids => Invalidate(), p => { }, Invalidate));
        }

        private API API => WEBSITE.PagesAPI();

        #endregion

        #region Supply

        private Lazy<string> _TileTemplate { get; }

        #endregion Supply

        #region Public

        /// <summary>
        /// The HTML template to use when displaying tiles for each page.
        /// </summary>
        public string TileTemplate => _TileTemplate.Value;

        #endregion Public

        #region Overridden

        /// <summary>
        /// Forces all pages to be recached on the next request for potential page search results.
        /// </summary>
        public void Invalidate() => _All.Invalidate();

        /// <summary>
        /// Retrieves all searchable pages from the website.
        /// </summary>
        /// <returns>All searchable pages.</returns>
        public override Page[] AllGetter()
        {
            // Takes a snapshot so that prefixes added while processing runs cannot change the
            // filter halfway through.
            var slugsToIgnore = SlugsToIgnore.ToArray();
            // A concurrent bag is used because Process may call the callback from several threads.
            // As a result the order of the returned pages is not guaranteed.
            var pages = new ConcurrentBag<Page>();

            API.Pages.Syncable.Process(page =>
            {
                // Any page whose slug begins with one of the ignored prefixes is left out. For
                // example, "/404/" excludes "/404/" and "/404/old/".
                if (!page.Slug.StartsWithAny(slugsToIgnore))
                    pages.Add(page);
            });

            return pages.ToArray();
        }

        /// <summary>
        /// Creates a cache of pages so that searching through all pages is faster.
        /// </summary>
        /// <param name="req">The search request..</param>
        /// <param name="minimumRelevance">The minimum relevance required.</param>
        /// <returns>The cache instance.</returns>
        public async override Task<AsyncResult<SearcherCache<Page>>> Create(SearchRequest req, Relevance minimumRelevance)
        {
            // When searching is disabled, no cache is built and the result carries a reason
            // message.
            if (!IsEnabled)
                return new AsyncResult<SearcherCache<Page>>("not enabled");

            // This searcher does not handle filtered requests, so any request with filters returns
            // no page results.
            if (req.ContainsFilters())
                return new AsyncResult<SearcherCache<Page>>("not filters");

            return await base.Create(req, minimumRelevance);
        }

        public override string TileTemplateGetter(Page page) => TileTemplate;

        private static PagesSearcher _Current = null;

        #endregion
    }
}

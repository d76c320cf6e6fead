/*
 * Collects every searcher plugin when constructed and runs one search request through all of them,
 * merging their results into a single response. OnSearch reads and validates the posted term,
 * builds a SearchRequest, runs it through API.Searchers and stores the merged result on the
 * request under "data". Search awaits each searcher in turn, times it, and concatenates items,
 * counts, filters and sorters, collapsing duplicate filter and sorter keys to the entry with the
 * lowest ListOrder. Get<T> finds a searcher by its type's full name, which is the Key the Searcher
 * base assigns.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Selmelio.Core.StringExtensions;
using static Selmelio.Module.Search.APIExtensions;
using static Selmelio.Sitepages.CMS.ConsoleLogger;

namespace Selmelio.Module.Search
{
    public class Searchers
    {
        private const int DefaultPerPage = 50;
        /// <summary>
        /// Limit on the raw posted term; a 128-character term is accepted and a 129-character one
        /// is rejected.
        /// </summary>
        private const int MaximumSearchLength = 128;
        private API API { get; }

        public Searchers(API api)
        {
            API = api;
            All = AllGetter();
        }

        public ConcurrentDictionary<string, Searcher> All { get; }

        /// <summary>
        /// Built eagerly in the constructor; each non-abstract iSearcher type is created with the
        /// website as its only constructor argument, and types that are not Searcher subclasses are
        /// skipped without logging.
        /// </summary>
        private ConcurrentDictionary<string, Searcher> AllGetter()
        {
            var iface = typeof(iSearcher);
            var results = new ConcurrentDictionary<string, Searcher>();
            foreach (var t in API.WEBSITE.Plugins.Types.Where(t => !t.IsAbstract && t.HasInterface(iface)))
            {
                if (Activator.CreateInstance(t, API.WEBSITE) is Searcher test)
                {
                    results.TryAdd(test.Key, test);
                }
            }
            return results;
        }

        /// <summary>
        /// Returns false when no searcher is registered under T's full name, which is logged, and
        /// also when the registered entry is not a T, because the as cast then yields null.
        /// </summary>
        public bool Get<T>(out T searcher) where T : Searcher
        {
            if (!All.TryGetValue(typeof(T).FullName, out Searcher s))
            {
                Important(API.WEBSITE, GetType(), "Searcher not found: [" + typeof(T).FullName + "] - This should be impossible!");
                searcher = null;
                return false;
            }
            searcher = s as T;
            return searcher != null;
        }

        /// <summary>
        /// The page number comes from the query string, while the term, vars, filter data and page
        /// size come from the posted form; perpage falls back to DefaultPerPage through OrDefault.
        /// </summary>
        public async Task OnSearch(WebsiteRequest req)
        {
            var term = req.Post.Get("term");
            if (term.IsEmpty())
            {
                req.SetErrorMessage("No search query received.");
                return;
            }
            if (term.Length > MaximumSearchLength)
            {
                req.SetErrorMessage($"Your search query was too long.  Please limit it to a maximum of {MaximumSearchLength} characters.");
                return;
            }
            var searchterm = new Term(term);
            var vars = req.Post.Get("vars");
            var pageNumber = req.QueryString.Get("page").ToInteger();
            var filterdata = req.Post.Get("filterdata");
            var perPage = req.Post.Get("perpage").ToInteger().OrDefault(DefaultPerPage);
            Important(this, "Start: Term=" + term);
            var start = DateTime.Now;
            var resultsRaw = await API.Searchers.Search(new SearchRequest(searchterm, pageNumber, filterdata, vars, perPage));
            if (!resultsRaw)
            {
                Important(this, "Error: Term=" + term);
                req.SetErrorMessage(resultsRaw.ErrorMessage);
                return;
            }
            var end = DateTime.Now;
            req["data"] = resultsRaw.Data;
            Important(this, "Finish: Term=" + term);
        }

        /// <summary>
        /// Searchers are awaited one after another in dictionary order, and a searcher that fails
        /// is left out instead of failing the whole search. Items are concatenated in that order,
        /// so BestRelevance is the first item's relevance from the first searcher that returned any
        /// items.
        /// </summary>
        public async Task<AsyncResult<SearchersResult>> Search(SearchRequest req)
        {
            var results = new List<SearcherResult>();
            Important(this, "Start: " + req.Term.Words.Select(i => i.Value).Join(" "));
            var searcherTimes = new Dictionary<string, string>();
            foreach (var pair in All)
            {
                var started = DateTime.Now;
                var resultRaw = await pair.Value.Search(req);
                if (resultRaw)
                {
                    var sw = DateTime.Now;
                    results.Add(resultRaw.Data);
                    searcherTimes[pair.Value.GetType().FullName] = $"Total:{(sw - started).TotalSeconds}, FilterTime: {resultRaw.Data.FilterTime}, SortTime: {resultRaw.Data.SortTime}";
                    Important(this, $"{pair.Value.GetType().FullName}, Total:{(sw - started ).TotalSeconds}, FilterTime: {resultRaw.Data.FilterTime}, SortTime: {resultRaw.Data.SortTime}");
                }
            }
            var end = DateTime.Now;
            var products = results.SelectMany(r => r.Items).ToArray();
            var result = new SearchersResult
            {
                Count = results.Sum(r => r.Count)
                , Items = products.Select(p => p.Html).ToArray()
                , PerPage = req.PerPage
                , PageNumber = req.PageNumber
                , Term = req.Term
                , Filters = DistinctifyFilters(results.SelectMany(r => r.Filters).OrderBy(f => f.ListOrder).ToList())
                , Sorters = DistinctifySorters(results.SelectMany(r => r.Sorters).OrderBy(f => f.ListOrder).ToList())
                , BestRelevance = products.FirstOrDefault()?.Relevance
                , Searchers = results.ToArray()
                , SearcherTimes = searcherTimes
            };
            Important(this, "End: " + req.Term.Words.Select(i => i.Value).Join(" "));
            return new AsyncResult<SearchersResult>(result);
        }

        /// <summary>
        /// The input is already ordered by ListOrder, so the first entry kept for each key has the
        /// lowest ListOrder; for example, keys A(1), B(2), A(5) give A(1), B(2). Returns an empty
        /// array when filters are disabled in settings.
        /// </summary>
        private FilterSerialized[] DistinctifyFilters(List<FilterSerialized> filters)
        {
            if(!API.Settings.IsFiltersEnabled)
            {
                return new FilterSerialized[0];
            }
            var keys = new List<string>();
            foreach (var f in filters.ToArray())
            {
                if (keys.Contains(f.Key))
                {
                    filters.Remove(f);
                }
                else
                {
                    keys.Add(f.Key);
                }
            }
            return filters.ToArray();
        }

        /// <summary>
        /// Removes duplicates the same way as DistinctifyFilters and is gated on the same
        /// IsFiltersEnabled setting.
        /// </summary>
        private SorterSerialized[] DistinctifySorters(List<SorterSerialized> sorters)
        {
            if (!API.Settings.IsFiltersEnabled)
            {
                return new SorterSerialized[0];
            }
            var keys = new List<string>();
            foreach (var f in sorters.ToArray())
            {
                if (keys.Contains(f.Key))
                {
                    sorters.Remove(f);
                }
                else
                {
                    keys.Add(f.Key);
                }
            }
            return sorters.ToArray();
        }

    }

}

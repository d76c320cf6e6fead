/*
 * Holds cached hits per term for one searcher and turns them into a filtered, sorted, paged
 * result. SearcherCaches is a concurrent string-keyed map of SearcherCache entries; each entry
 * keeps the term and its scored items. ToResult runs the request through the searcher's filters,
 * then its sorters, then slices out one page and renders each item through the searcher.
 */
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Selmelio.Module.Search
{
    public class SearcherCaches<T> where T : OfItem
    {
        private Searcher<T> Searcher { get; }
        public ConcurrentDictionary<string, SearcherCache<T>> All { get; } = new ConcurrentDictionary<string, SearcherCache<T>>();
        public SearcherCaches(Searcher<T> searcher) { this.Searcher = searcher; }
    }

    public class SearcherCache<T> where T : OfItem
    {
        public SearcherCache(Term term, SearcherCacheItem<T>[] results)
        {
            this.Term = term;
            this.Results = results;
            // Count is fixed to the cached hit total at construction, not to any filtered count.
            this.Count = this.Results.Length;
        }

        [Newtonsoft.Json.JsonIgnore] public Term Term { get; }
        [Newtonsoft.Json.JsonProperty("term")] public string TermValue => this.Term.Value;
        [Newtonsoft.Json.JsonProperty("count")] public int Count { get; set; }
        [Newtonsoft.Json.JsonIgnore] public SearcherCacheItem<T>[] Results { get; }

        public SearcherResult ToResult(Searcher<T> searcher, SearchRequest req)
        {
            var items = Results;
            double FilterTime = 0;
            if (req.Filters != null && req.Filters.Any())
            {
                var filterStart = DateTime.Now;
                items = searcher.Filters.Filter(req, items);
                FilterTime = (DateTime.Now - filterStart).TotalSeconds;
            }

            var sortStart = DateTime.Now;
            items = searcher.Sorters.Sort(req, items);
            // Sorting always runs, and both timings are wall-clock seconds; FilterTime stays 0
            // when no filter was requested.
            var SortTime = (DateTime.Now - sortStart).TotalSeconds;
            // Count is taken after filtering. Paging is zero-based, so PerPage 10 and PageNumber 2
            // skip 20 items and take items 20 to 29. Filter and sorter options are built from the
            // unfiltered Results, so the offered options do not narrow as filters are applied.
            return new SearcherResult()
            {
                Title = searcher.Title,
                Term = this.Term,
                Count = items.Length,
                Items = items.Skip(req.PerPage * req.PageNumber).Take(req.PerPage).Select(p => searcher.ToResultItem(p)).ToArray(),
                SearcherKey = searcher.Key,
                Filters = searcher.Filters.Serialize(Results),
                Sorters = searcher.Sorters.Serialize(Results),
                FilterTime = FilterTime,
                SortTime = SortTime,
            };
        }
    }

    public class SearcherCacheItem<T> where T : OfItem
    {
        public SearcherCacheItem(RelevanceScore relevance, T item)
        {
            Relevance = relevance;
            Item = item;
        }

        public T Item { get; set; }
        public RelevanceScore Relevance { get; set; }

        /// <summary>
        /// Not set by the constructor; it is copied as is into the result item.
        /// </summary>
        public DateTime Date { get; set; }

        public SearcherResultItem ToSearcherResultItem(string html)
        {
            return new SearcherResultItem() { Relevance = this.Relevance, Date = Date, Html = html };
        }
    }

}

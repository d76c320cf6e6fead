/*
 * Finds every plugin filter for one searcher, keeps them by key, and applies or describes them for
 * a request. The set is built once, on first access to All.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Search
{
    public class SearcherFilters<T> where T : OfItem
    {
        private Searcher<T> Searcher { get; }
        public SearcherFilters(Searcher<T> searcher)
        {
            this.Searcher = searcher;
            _All = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, SearcherFilter<T>>>(AllGetter);
        }

        private Lazy<ConcurrentDictionary<string, SearcherFilter<T>>> _All { get; }
        public ConcurrentDictionary<string, SearcherFilter<T>> All => _All.Value;
        private ConcurrentDictionary<string, SearcherFilter<T>> AllGetter()
        {
            var iface = typeof(iSearcherFilter<T>);
            var all = new ConcurrentDictionary<string, SearcherFilter<T>>();
            // Each non-abstract plugin type implementing iSearcherFilter<T> is built with the
            // website as its only constructor argument. A type that is not a SearcherFilter<T> is
            // logged and skipped, and on a duplicate key TryAdd keeps the first filter.
            foreach (var type in Searcher.WEBSITE.Plugins.Types.Where(t => !t.IsAbstract && t.HasInterface(iface)))
            {
                if (Activator.CreateInstance(type, Searcher.WEBSITE) is SearcherFilter<T> filter)
                {
                    all.TryAdd(filter.Key, filter);
                }
                else { ConsoleLogger.Important(Searcher.WEBSITE, GetType(), "Error starting search filter: " + type.FullName); }
            }
            return all;
        }

        public FilterSerialized[] Serialize(SearcherCacheItem<T>[] items)
        {
            return this.All.Values.OrderBy(f => f.ListOrder).Select(f => f.ToSerializable(items)).ToArray();
        }

        public SearcherCacheItem<T>[] Filter(SearchRequest req, SearcherCacheItem<T>[] items)
        {
            if (req.Filters == null || !req.Filters.Any()) { return items; }
            var output = items.ToList();
            // Empty values and unknown keys are ignored. Each remaining filter narrows the same
            // list, so different keys combine as AND, and each value is passed whole as a
            // single-element array; for {a:"x", b:""} only filter a runs.
            foreach (var set in req.Filters.Where(p => !p.Value.IsEmpty()).ToArray())
            {
                if (this.All.TryGetValue(set.Key, out var filter))
                {
                    filter.Filter(output, new[] { set.Value });
                }
            }
            return output.ToArray();
        }
    }
}

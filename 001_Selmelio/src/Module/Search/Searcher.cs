/*
 * Provides the generic base for a searcher that scores a fixed set of items against a search term,
 * plus the registry that sorts its hits. A concrete searcher supplies every item through AllGetter
 * and a tile template through TileTemplateGetter. Search first looks for a cached hit set keyed on
 * the raw term; otherwise Create scores each item, keeps those at or above MinimumRelevance, and
 * the set is cached only for unfiltered requests. SearcherSorters finds its sorters by reflecting
 * over plugin types and falls back to relevance-then-score ordering. The non-generic base sets
 * each searcher's Key to its type's full name, the key Searchers uses to find it.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Selmelio.Sitepages.CMS.ConsoleLogger;
using static Selmelio.Sitepages.CMS.ApplicationExtensions;

namespace Selmelio.Module.Search
{
    public abstract class Searcher<T> : Searcher
        where T : OfItem
    {
        /// <summary>
        /// Backs Cache; the constructor gives it a factory that builds a SearcherCaches bound to
        /// this searcher.
        /// </summary>
        private Cached<SearcherCaches<T>> _Cache { get; }
        public SearcherCaches<T> Cache
        {
            get
            {
                return _Cache.Value;
            }
        }

        private Lazy<SearcherFilters<T>> _Filters { get; }
        public SearcherFilters<T> Filters
        {
            get
            {
                return _Filters.Value;
            }
        }

        private Lazy<SearcherSorters<T>> _Sorters { get; }
        public SearcherSorters<T> Sorters
        {
            get
            {
                return _Sorters.Value;
            }
        }

        /// <summary>
        /// Virtual so a derived searcher can return its own SearcherSorters subclass, for example
        /// one with a different DefaultSort; it runs through the Lazy on first access to Sorters,
        /// not during construction.
        /// </summary>
        public virtual SearcherSorters<T> SortersGetter()
        {
            return new SearcherSorters<T>(this);
        }

        /// <summary>
        /// Only wires up factories here; the item list, cache, filters and sorters are built when
        /// first read.
        /// </summary>
        public Searcher(iWebsite website, string title) : base(website, title)
        {
            _All = new Cached<T[]>(AllGetter);
            _Cache = new Cached<SearcherCaches<T>>(() =>
            {
                return new SearcherCaches<T>(this);
            });
            _Filters = GetLazy<SearcherFilters<T>>(() =>
            {
                return new SearcherFilters<T>(this);
            });
            _Sorters = GetLazy<SearcherSorters<T>>(SortersGetter);
        }
        public Cached<T[]> _All { get; }
        /// <summary>
        /// Supplies the full item set held by _All, which both GetItems and GetInternalSearchItems
        /// read by default.
        /// </summary>
        public abstract T[] AllGetter();

        public override bool ContainsSorter(string key)
        {
            return Sorters.All.ContainsKey(key);
        }

        /// <summary>
        /// The cache lookup keys only on req.Term.Value, so requests with the same term but a
        /// different page, sorter or per-page size share one entry; the current request is passed
        /// to ToResult on every path.
        /// </summary>
        public override async Task<AsyncResult<SearcherResult>> Search(SearchRequest req)
        {
            if (Cache.All.TryGetValue(req.Term.Value, out SearcherCache<T> cached))
            {
                Important(this, "Searching FromCache: " + req.Term.Words.Select(i => i.Value).Join(" "));
                return new AsyncResult<SearcherResult>(cached.ToResult(this, req));
            }
            Important(this, "Searching Start: " + req.Term.Words.Select(i => i.Value).Join(" "));
            var result = await Create(req, MinimumRelevance);
            if (!result)
            {
                Important(this, "Searching Failed: " + req.Term.Words.Select(i => i.Value).Join(" "));
                return new AsyncResult<SearcherResult>(result.ErrorMessage);
            }
            // GetItems receives the request and may narrow items by its filters in an override, so
            // caching a filtered hit set under the bare term could hand it to a later unfiltered
            // search; TryAdd keeps whichever entry for the term was stored first.
            if (!req.ContainsFilters())
            {
                Cache.All.TryAdd(req.Term.Value, result.Data);
            }
            Important(this, "Searching Ended: " + req.Term.Words.Select(i => i.Value).Join(" "));
            return new AsyncResult<SearcherResult>(result.Data.ToResult(this, req));
        }

        public virtual T[] GetItems(SearchRequest req)
        {
            return _All.Value;
        }

        /// <summary>
        /// Scores items one by one and drops any whose relevance is below minimumRelevance; the
        /// hits are not ordered here, since ordering is applied later through SearcherSorters.
        /// </summary>
        public virtual Task<AsyncResult<SearcherCache<T>>> Create(SearchRequest req, Relevance minimumRelevance)
        {
            var outItems = new ConcurrentBag<SearcherCacheItem<T>>();
            var tasks = new List<Task>();
            foreach (var item in GetItems(req))
            {
                var search = item.Search(req.Term);
                if (search.Relevance >= minimumRelevance)
                {
                    outItems.Add(CreateResultItem(search, item));
                }
            }
            return Task.FromResult(new AsyncResult<SearcherCache<T>>(new SearcherCache<T>(req.Term, outItems.ToArray())));
        }

        /// <summary>
        /// Override to wrap a scored item in a subclass of SearcherCacheItem.
        /// </summary>
        public virtual SearcherCacheItem<T> CreateResultItem(RelevanceScore relevance, T item)
        {
            return new SearcherCacheItem<T>(relevance, item);
        }

        /// <summary>
        /// Returns the Never sentinel unless a derived searcher supplies a real date for its items.
        /// </summary>
        public virtual DateTime DateGetter(T item)
        {
            return DateTimeExtensions.Never;
        }

        public virtual string ItemToHtml(T item)
        {
            return item.ToHtml(TileTemplateGetter(item));
        }

        public abstract string TileTemplateGetter(T item);

        /// <summary>
        /// Renders the item through ItemToHtml, so the HTML follows the template chosen by
        /// TileTemplateGetter for that item.
        /// </summary>
        public virtual SearcherResultItem ToResultItem(SearcherCacheItem<T> cacheItem)
        {
            return cacheItem.ToSearcherResultItem(ItemToHtml(cacheItem.Item));
        }

        /// <summary>
        /// Defaults to EveryWord; Search passes this value to Create.
        /// </summary>
        public Relevance MinimumRelevance { get; set; } = Relevance.EveryWord;

        public virtual T[] GetInternalSearchItems()
        {
            return _All.Value;
        }

        /// <summary>
        /// Items are scored in parallel, so hits go into a ConcurrentBag and arrive in no fixed
        /// order; the sort then fixes the order as relevance descending, score descending, then
        /// name ascending to break ties. Returns true on every path, with an empty array when
        /// nothing qualifies.
        /// </summary>
        public virtual bool InternalSearch(Term term, Relevance minimumRelevance, out InternalSearchResult[] results)
        {
            var outItems = new ConcurrentBag<InternalSearchResult>();
            var items = GetInternalSearchItems();
            System.Threading.Tasks.Parallel.ForEach(items, product =>
            {
                var search = product.Search(term);
                if (search.Relevance >= minimumRelevance)
                {
                    outItems.Add(new InternalSearchResult(product, search));
                }
            });
            results = outItems
                .OrderByDescending(i => i.Relevance.Relevance)
                .ThenByDescending(i => i.Relevance.Score)
                .ThenBy(i => i.Item.Name)
                .ToArray();
            return true;
        }
        /// <summary>
        /// Pairs a matched item with the score it received from InternalSearch.
        /// </summary>
        public class InternalSearchResult
        {
            internal InternalSearchResult(T item, RelevanceScore relevance)
            {
                Item = item;
                Relevance = relevance;
            }
            public T Item { get; set; }
            public RelevanceScore Relevance { get; set; }
        }
    }

    /// <summary>
    /// Non-generic base that lets Searchers hold searchers over different item types in one
    /// dictionary; Key is the concrete type's full name, which Searchers.Get&lt;T&gt; matches
    /// against typeof(T).FullName.
    /// </summary>
    public abstract class Searcher : iSearcher
    {
        public const int PerPage = 50;

        public iWebsite WEBSITE { get; }
        public abstract Task<AsyncResult<SearcherResult>> Search(SearchRequest req);
        public string Key { get; }
        public string Title { get; }
        public abstract bool ContainsSorter(string key);

        public Searcher(iWebsite website, string title)
        {
            WEBSITE = website;
            Title = title;
            Key = GetType().FullName;
        }
    }

    /// <summary>
    /// Key is the full type name passed through ToMD5, and SearcherSorters.Sort matches req.Sorter
    /// against it; ListOrder defaults to 99, so sorters that set a lower value are listed first.
    /// </summary>
    public abstract class SearcherSorter<T> : iSearcherSorter<T>
        where T : OfItem
    {
        public abstract string Label { get; }
        public iWebsite WEBSITE { get; }
        public abstract SearcherCacheItem<T>[] Sort(SearcherCacheItem<T>[] items);
        public int ListOrder { get; set; } = 99;
        public SearcherSorter(iWebsite website)
        {
            WEBSITE = website;
            Key = GetType().FullName.ToMD5();
        }
        public string Key { get; }
        /// <summary>
        /// Only the key, label and list order are serialised for the client.
        /// </summary>
        public SorterSerialized ToSerializable(SearcherCacheItem<T>[] items)
        {
            return new SorterSerialized
            {
                Key = Key
                , Label = Label
                , ListOrder = ListOrder
            };
        }
    }

    public class SorterSerialized : iSerializable
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public int ListOrder { get; set; }
    }

    public class SearcherSorters<T> where T : OfItem
    {
        private Searcher<T> Searcher { get; }

        public SearcherSorters(Searcher<T> searcher)
        {
            Searcher = searcher;
            _All = GetLazy(AllGetter);
        }

        private Lazy<ConcurrentDictionary<string, SearcherSorter<T>>> _All { get; }
        public ConcurrentDictionary<string, SearcherSorter<T>> All { get { return _All.Value; } }

        /// <summary>
        /// Instantiates each non-abstract plugin type that implements iSearcherSorter&lt;T&gt;,
        /// passing the website as the single constructor argument. Types that are not
        /// SearcherSorter&lt;T&gt; are logged and skipped, and when two sorters share a Key, TryAdd
        /// keeps the first.
        /// </summary>
        private ConcurrentDictionary<string, SearcherSorter<T>> AllGetter()
        {
            var iface = typeof(iSearcherSorter<T>);
            var results = new ConcurrentDictionary<string, SearcherSorter<T>>();
            foreach (var t in Searcher.WEBSITE.Plugins.Types.Where(t => !t.IsAbstract && t.HasInterface(iface)))
            {
                if (Activator.CreateInstance(t, Searcher.WEBSITE) is SearcherSorter<T> test)
                {
                    results.TryAdd(test.Key, test);
                }
                else
                {
                    Important(Searcher.WEBSITE, GetType(), "Error starting search sorter: " + t.FullName);
                }
            }
            return results;
        }

        public SorterSerialized[] Serialize(SearcherCacheItem<T>[] items)
        {
            return All.Values.OrderBy(f => f.ListOrder).Select(f => f.ToSerializable(items)).ToArray();
        }

        /// <summary>
        /// Ranks by relevance descending, then score descending; LINQ ordering is stable, so equal
        /// items keep their input order.
        /// </summary>
        public virtual SearcherCacheItem<T>[] DefaultSort(SearchRequest req, SearcherCacheItem<T>[] items)
        {
            return items.OrderByDescending(i => i.Relevance.Relevance)
                .ThenByDescending(i => i.Relevance.Score)
                .ToArray();
        }

        /// <summary>
        /// An empty sorter key or one that matches no registered sorter falls back to DefaultSort,
        /// so an unknown key never fails the search.
        /// </summary>
        public virtual SearcherCacheItem<T>[] Sort(SearchRequest req, SearcherCacheItem<T>[] items)
        {
            if(req.Sorter.IsEmpty())
            {
                return DefaultSort(req, items);
            }
            if(!All.TryGetValue(req.Sorter, out SearcherSorter<T> searcher))
            {
                return DefaultSort(req, items);
            }
            return searcher.Sort(items);
        }
    }


}

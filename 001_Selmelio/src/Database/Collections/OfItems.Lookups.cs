/*
 * Keeps in-memory indexes over a collection's items, keyed by a value worked out from each item. A
 * single lookup holds one item per key, and a group holds every item per key. Each index is built
 * from Master.All on first read and is then patched as items change. OfItemsLookups passes create,
 * update and delete events to every registered index, clears the registered Cached values, and
 * tells the master of updates, deletes and refreshes. An index that has not been built yet ignores
 * these events, because its later build reads the current items anyway.
 */
using Selmelio.Core;
using System.Collections.Concurrent;

namespace Selmelio.Database.Collections
{
    public abstract partial class OfItems<T> where T : OfItem
    {
        #region Lookups

        /// <summary>
        /// The lookups of a collection. Each hears of every create, update and delete; updates,
        /// deletes and refreshes are then passed on to the collection's subscribers, and the
        /// cached lookups are dropped so they are read again.
        /// </summary>
        public class OfItemsLookups
        {
            internal OfItemsLookups(OfItems<T> master)
            {
                Master = master;
            }

            private OfItems<T> Master { get; }

            /// <summary>
            /// Every lookup made by the Create and CreateGroup methods; each event walks a ToArray
            /// snapshot, so a lookup registered during the walk does not break it.
            /// </summary>
            private ConcurrentBag<IItemsLookup<T>> All { get; } = new ConcurrentBag<IItemsLookup<T>>();

            /// <summary>
            /// The values from AddCachedLookup; an update leaves them alone, so a value worked out
            /// from an item's fields keeps its old result until the next create, delete or refresh.
            /// </summary>
            private ConcurrentBag<Cached> CachedLookups { get; } = new ConcurrentBag<Cached>();

            /// <summary>
            /// Returns the same instance it registers, so each Create method hands back its own
            /// lookup type.
            /// </summary>
            private TLookup Add<TLookup>(TLookup lookup) where TLookup : IItemsLookup<T>
            {
                All.Add(lookup);
                return lookup;
            }

            /// <summary>
            /// Empty keys are not indexed.
            /// </summary>
            public OfItemsLookup<string> Create(Func<T, string> keyGetter, Func<string, string> keyNormalizer = null, IEqualityComparer<string> comparer = null)
            {
                return Add(new ByStringLookup(Master, keyGetter, keyNormalizer, comparer));
            }

            /// <summary>
            /// A key of 0 is not indexed.
            /// </summary>
            public OfItemsLookup<int> Create(Func<T, int> keyGetter, Func<int, int> keyNormalizer = null, IEqualityComparer<int> comparer = null)
            {
                return Add(new ByIntegerLookup(Master, keyGetter, keyNormalizer, comparer));
            }

            /// <summary>
            /// This generic form only drops null keys, so a value-type key such as 0 is indexed
            /// here, unlike in ByIntegerLookup.
            /// </summary>
            public OfItemsLookup<TKey> Create<TKey>(Func<T, TKey> keyGetter, Func<TKey, TKey> keyNormalizer = null, IEqualityComparer<TKey> comparer = null)
            {
                return Add(new OfItemsLookup<TKey>(Master, keyGetter, keyNormalizer, comparer));
            }

            public OfItemsLookupGroup<string> CreateGroup(Func<T, string> keyGetter, Func<string, string> keyNormalizer = null, IEqualityComparer<string> comparer = null)
            {
                return Add(new ByStringLookupGroup(Master, keyGetter, keyNormalizer, comparer));
            }

            public OfItemsLookupGroup<int> CreateGroup(Func<T, int> keyGetter, Func<int, int> keyNormalizer = null, IEqualityComparer<int> comparer = null)
            {
                return Add(new ByIntegerLookupGroup(Master, keyGetter, keyNormalizer, comparer));
            }

            public OfItemsLookupGroup<TKey> CreateGroup<TKey>(Func<T, TKey> keyGetter, Func<TKey, TKey> keyNormalizer = null, IEqualityComparer<TKey> comparer = null)
            {
                return Add(new OfItemsLookupGroup<TKey>(Master, keyGetter, keyNormalizer, comparer));
            }

            /// <summary>
            /// A value read from the items on first use, and read again after any create, delete
            /// or refresh.
            /// </summary>
            public Cached<TLookup> AddCachedLookup<TLookup>(Func<TLookup> getter)
            {
                var cached = new Cached<TLookup>(getter);
                CachedLookups.Add(cached);
                return cached;
            }

            /// <summary>
            /// Unlike update and delete, nothing is passed on to the master here.
            /// </summary>
            public void OnCreate(T item)
            {
                foreach (var lookup in All.ToArray()) lookup.OnCreate(item);
                ClearCachedLookups();
            }

            public void OnUpdate(T item)
            {
                foreach (var lookup in All.ToArray()) lookup.OnUpdate(item);
                Master.NotifyOfUpdate(item);
            }

            /// <summary>
            /// The indexes are patched and the cache cleared before subscribers hear of the delete,
            /// so a subscriber that reads a lookup no longer finds the item.
            /// </summary>
            public void OnDelete(T item)
            {
                foreach (var lookup in All.ToArray()) lookup.OnDelete(item);
                ClearCachedLookups();
                Master.NotifyOfDelete(new[] { item.Id });
            }

            public void OnDelete(T[] items)
            {
                foreach (var lookup in All.ToArray()) lookup.OnDelete(items);
                ClearCachedLookups();
                // Items with ids 3 and 7 give one NotifyOfDelete call with [3, 7], not two calls.
                Master.NotifyOfDelete(items.Select(i => i.Id).ToArray());
            }

            public void OnRefresh()
            {
                // Invalidated first, so subscribers that read lookups during the refresh notice
                // trigger a rebuild from the current items.
                Invalidate();
                Master.NotifyOfRefresh();
            }

            public void Invalidate()
            {
                foreach (var lookup in All.ToArray()) lookup.Invalidate();
                ClearCachedLookups();
            }

            public void ClearCachedLookups()
            {
                foreach (var cached in CachedLookups.ToArray()) cached.Invalidate();
            }
        } // OfItemsLookups

        /// <summary>
        /// One item per key, read from the collection on first use. When two items share a key the
        /// first one met keeps it.
        /// </summary>
        public class OfItemsLookup<TKey> : IItemsLookup<T, TKey>
        {
            /// <summary>
            /// For a lookup that keeps its own items.
            /// </summary>
            protected OfItemsLookup()
            {
            }

            /// <summary>
            /// Only the Cached holder is set up here; nothing is read from the master until All is
            /// first read.
            /// </summary>
            internal OfItemsLookup(OfItems<T> master, Func<T, TKey> keyGetter, Func<TKey, TKey> keyNormalizer, IEqualityComparer<TKey> comparer)
            {
                // The comparer decides which keys are the same; StringComparer.OrdinalIgnoreCase,
                // for example, would make "Abc" and "abc" one key.
                Comparer = comparer ?? EqualityComparer<TKey>.Default;
                Master = master;
                KeyGetter = keyGetter;
                KeyNormalizer = keyNormalizer;
                _All = new Cached<ConcurrentDictionary<TKey, T>>(AllGetter);
            }

            private OfItems<T> Master { get; }
            private Func<T, TKey> KeyGetter { get; }
            private Func<TKey, TKey> KeyNormalizer { get; }
            private IEqualityComparer<TKey> Comparer { get; }

            private Cached<ConcurrentDictionary<TKey, T>> _All { get; }
            private ConcurrentDictionary<TKey, T> All => _All.Value;

            private ConcurrentDictionary<TKey, T> AllGetter()
            {
                var all = new ConcurrentDictionary<TKey, T>(Comparer);
                // Walking in id order while TryAdd keeps the first entry means the lowest id wins:
                // items 4 and 9 that both have key "x" give "x" -> 4.
                foreach (var item in Master.All.Values.OrderBy(i => i.Id))
                {
                    if (GetKey(item, out var key)) all.TryAdd(key, item);
                }
                return all;
            }

            public virtual bool IsValid(TKey key)
            {
                return key != null;
            }

            private TKey NormalizeKey(TKey key)
            {
                // A null key skips the normalizer, so the normalizer never receives null.
                return KeyNormalizer == null || key == null ? key : KeyNormalizer(key);
            }

            private bool GetKey(T item, out TKey key)
            {
                // The key is normalized before IsValid checks it, so a normalizer that returns an
                // empty string keeps the item out of a ByStringLookup.
                key = NormalizeKey(KeyGetter(item));
                return IsValid(key);
            }

            public virtual bool TryGetValue(TKey key, out T item)
            {
                // The key asked for is normalized the same way as the indexed keys; with a
                // lower-casing normalizer, "ABC" finds the item indexed under "abc".
                key = NormalizeKey(key);
                // Returning before All is read means a null key neither builds the index nor
                // reaches ConcurrentDictionary.TryGetValue, which throws on a null key.
                if (key == null)
                {
                    item = null;
                    return false;
                }
                return All.TryGetValue(key, out item);
            }

            public bool ContainsKey(TKey key)
            {
                return TryGetValue(key, out _);
            }

            public TKey[] Keys()
            {
                return All.Keys.ToArray();
            }

            public void Invalidate()
            {
                _All.Invalidate();
            }

            public void OnCreate(T item)
            {
                if (!_All.IsValueCreated) return;
                // TryAdd leaves a key that is already held with its item, so a new item that
                // shares that key is not indexed.
                if (GetKey(item, out var key)) All.TryAdd(key, item);
            }

            /// <summary>
            /// The item leaves the key it had and takes its new one.
            /// </summary>
            public void OnUpdate(T item)
            {
                if (!_All.IsValueCreated) return;
                // The item's old key cannot be worked out, because its values are read from the
                // row and already show the change, so it is removed by id. Item 5 renamed from "a"
                // to "b" loses "a" -> 5 here and gains "b" -> 5 in OnCreate.
                Remove(item.Id);
                OnCreate(item);
            }

            public void OnDelete(T item)
            {
                if (!_All.IsValueCreated) return;
                Remove(item.Id);
            }

            public void OnDelete(T[] items)
            {
                if (!_All.IsValueCreated) return;
                foreach (var item in items) Remove(item.Id);
            }

            private void Remove(int id)
            {
                // This scans every pair, so its cost grows with the index. It removes each key
                // whose item has the id, and the ToArray snapshot means removal does not happen
                // during the walk.
                foreach (var pair in All.Where(p => p.Value.Id == id).ToArray())
                {
                    All.TryRemove(pair.Key, out _);
                }
            }
        } // OfItemsLookup

        public class ByStringLookup : OfItemsLookup<string>
        {
            internal ByStringLookup(OfItems<T> master, Func<T, string> keyGetter, Func<string, string> keyNormalizer, IEqualityComparer<string> comparer) : base(master, keyGetter, keyNormalizer, comparer)
            {
            }

            public override bool IsValid(string key)
            {
                // Keys that IsEmpty reports, after normalization, are never indexed.
                return !key.IsEmpty();
            }
        } // ByStringLookup

        public class ByIntegerLookup : OfItemsLookup<int>
        {
            internal ByIntegerLookup(OfItems<T> master, Func<T, int> keyGetter, Func<int, int> keyNormalizer, IEqualityComparer<int> comparer) : base(master, keyGetter, keyNormalizer, comparer)
            {
            }

            public override bool IsValid(int key)
            {
                // Items whose key is 0 are never added, so TryGetValue(0) always misses.
                return key != 0;
            }
        } // ByIntegerLookup

        /// <summary>
        /// The items by key, each key's items by id, read from the collection on first use.
        /// </summary>
        public class OfItemsLookupGroup<TKey> : IItemsLookupGroup<T, TKey>
        {
            /// <summary>
            /// For a lookup that keeps its own items.
            /// </summary>
            protected OfItemsLookupGroup()
            {
            }

            internal OfItemsLookupGroup(OfItems<T> master, Func<T, TKey> keyGetter, Func<TKey, TKey> keyNormalizer, IEqualityComparer<TKey> comparer)
            {
                Comparer = comparer ?? EqualityComparer<TKey>.Default;
                Master = master;
                KeyGetter = keyGetter;
                KeyNormalizer = keyNormalizer;
                _All = new Cached<ConcurrentDictionary<TKey, ConcurrentDictionary<int, T>>>(AllGetter);
            }

            private OfItems<T> Master { get; }
            public Func<T, TKey> KeyGetter { get; }
            public Func<TKey, TKey> KeyNormalizer { get; }
            private IEqualityComparer<TKey> Comparer { get; }

            private Cached<ConcurrentDictionary<TKey, ConcurrentDictionary<int, T>>> _All { get; }
            private ConcurrentDictionary<TKey, ConcurrentDictionary<int, T>> All => _All.Value;

            private ConcurrentDictionary<TKey, ConcurrentDictionary<int, T>> AllGetter()
            {
                var all = new ConcurrentDictionary<TKey, ConcurrentDictionary<int, T>>(Comparer);
                // Unlike the single lookup, no order is needed, because every item of a key is
                // kept.
                foreach (var item in Master.All.Values)
                {
                    // GetOrAdd makes a key's group when its first item is met; each group is keyed
                    // by item id.
                    if (GetKey(item, out var key)) all.GetOrAdd(key, k => new ConcurrentDictionary<int, T>()).TryAdd(item.Id, item);
                }
                return all;
            }

            public virtual bool IsValid(TKey key)
            {
                return key != null;
            }

            private TKey NormalizeKey(TKey key)
            {
                return KeyNormalizer == null || key == null ? key : KeyNormalizer(key);
            }

            private bool GetKey(T item, out TKey key)
            {
                key = NormalizeKey(KeyGetter(item));
                return IsValid(key);
            }

            /// <summary>
            /// False, with null items, for a key no item has.
            /// </summary>
            public virtual bool TryGetValue(TKey key, out T[] items)
            {
                // Remove can leave a group empty in the dictionary, so an empty group counts the
                // same as a missing key.
                if (!TryGetDictionary(key, out var group) || group.IsEmpty)
                {
                    items = null;
                    return false;
                }
                // The array is a copy; a later change to the group does not alter it.
                items = group.Values.ToArray();
                return true;
            }

            /// <summary>
            /// This hands out the live group, which later patches change. It returns true with an
            /// empty group for a key whose items were all removed.
            /// </summary>
            public bool TryGetDictionary(TKey key, out ConcurrentDictionary<int, T> group)
            {
                key = NormalizeKey(key);
                if (key == null)
                {
                    group = null;
                    return false;
                }
                return All.TryGetValue(key, out group);
            }

            public bool ContainsKey(TKey key)
            {
                return TryGetValue(key, out T[] _);
            }

            public TKey[] Keys()
            {
                // Empty groups left behind by Remove are skipped, so only keys that still have
                // items are listed.
                return All.Where(p => !p.Value.IsEmpty).Select(p => p.Key).ToArray();
            }

            public int Count(TKey key)
            {
                // This gives 0 for a null key, an unknown key or an emptied group.
                return TryGetDictionary(key, out var group) ? group.Count : 0;
            }

            public void Invalidate()
            {
                _All.Invalidate();
            }

            public void OnCreate(T item)
            {
                if (!_All.IsValueCreated) return;
                // The indexer replaces any entry with the same id, so adding an item twice leaves
                // one entry.
                if (GetKey(item, out var key)) All.GetOrAdd(key, k => new ConcurrentDictionary<int, T>())[item.Id] = item;
            }

            /// <summary>
            /// The item leaves the group of the key it had and joins the group of its new one.
            /// </summary>
            public void OnUpdate(T item)
            {
                if (!_All.IsValueCreated) return;
                // As in the single lookup, the old key cannot be worked out, so the item is
                // removed from every group by id and then added under its current key.
                Remove(item.Id);
                OnCreate(item);
            }

            public void OnDelete(T item)
            {
                if (!_All.IsValueCreated) return;
                Remove(item.Id);
            }

            public void OnDelete(T[] items)
            {
                if (!_All.IsValueCreated) return;
                foreach (var item in items) Remove(item.Id);
            }

            private void Remove(int id)
            {
                // Every group is scanned. A group left empty stays in the dictionary, and
                // TryGetValue, Keys and Count treat it as absent.
                foreach (var group in All.Values) group.TryRemove(id, out _);
            }
        } // OfItemsLookupGroup

        public class ByStringLookupGroup : OfItemsLookupGroup<string>
        {
            internal ByStringLookupGroup(OfItems<T> master, Func<T, string> keyGetter, Func<string, string> keyNormalizer, IEqualityComparer<string> comparer) : base(master, keyGetter, keyNormalizer, comparer)
            {
            }

            public override bool IsValid(string key)
            {
                // Keys that IsEmpty reports, after normalization, get no group.
                return !key.IsEmpty();
            }
        } // ByStringLookupGroup

        public class ByIntegerLookupGroup : OfItemsLookupGroup<int>
        {
            internal ByIntegerLookupGroup(OfItems<T> master, Func<T, int> keyGetter, Func<int, int> keyNormalizer, IEqualityComparer<int> comparer) : base(master, keyGetter, keyNormalizer, comparer)
            {
            }

            public override bool IsValid(int key)
            {
                // A key of 0 gets no group, so Count(0) is always 0.
                return key != 0;
            }
        } // ByIntegerLookupGroup

        #endregion
    } // OfItems
} // Selmelio.Database.Collections

/*
 * Keeps a per-parent view over a master item collection: the items whose parent id, compared
 * through IsEqual, matches this parent's key. An id-keyed dictionary is built lazily from the
 * master. CRUD callbacks, which the constructor subscribes to the master, then keep that
 * dictionary in step. Ordered and displayable arrays, keyed single and group lookups, and
 * registered cacheables are all derived from it and are invalidated when it changes. Each callback
 * returns early while the id dictionary has not been built, so nothing is built just to be
 * updated. The nested OfItemsLookups passes each change on to every lookup registered through its
 * Create and CreateGroup methods.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Sitepages.CMS;

/// <summary>
/// Subclasses define key equality through IsEqual, and IsMatch uses it to decide which master items
/// belong to this parent.
/// </summary>
public abstract class OfItemsCategoryBase<TKey, TParent, T> : iOfItemsCategory<T>
    where TParent : Selmelio.Database.Collections.OfItem
    where T : Selmelio.Database.Collections.OfItem
{
    #region Members

    /// <summary>
    /// Default entry name inside each item's ListOrders, used until ListOrderKey is set to
    /// something else.
    /// </summary>
    public const string DefaultListOrderKey = "listorder";

    #endregion

    #region Enforced

    /// <summary>
    /// IsMatch calls it with this category's ParentId first and the child's parent id second.
    /// </summary>
    public abstract bool IsEqual(TKey key1, TKey key2);

    /// <summary>
    /// Selects which ListOrders entry OrderedGetter sorts on and SetListOrder writes. A change only
    /// shows in Ordered once the arrays are invalidated.
    /// </summary>
    public string ListOrderKey { get; set; } = DefaultListOrderKey;

    Selmelio.Database.Collections.OfItems<T> Selmelio.Database.Collections.iOfItemsCategory<T>.Master => Master;

    public OfItems<T> Master { get; private set; }

    public iWebsite WEBSITE => Master.WEBSITE;

    public TParent Parent { get; private set; }

    public TKey ParentId { get; private set; }

    /// <summary>
    /// Identity unless the constructor receives a normalizer.
    /// </summary>
    internal Func<TKey, TKey> KeyNormalizer { get; } = (k) => k;

    internal Func<TParent, TKey> ParentKeyGetter { get; private set; }

    internal Func<T, TKey> ChildParentIdGetter { get; private set; }

    internal Func<T, TKey> ChildIdGetter { get; private set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Order matters here. ParentId can only be read after Parent and ParentKeyGetter are set. All
    /// caches exist before the two subscriptions, so a callback arriving right after subscribing
    /// finds them in place. ParentId is read once, so later changes to the parent's key are not
    /// picked up.
    /// </summary>
    public OfItemsCategoryBase(
        TParent parent,
        OfItems<T> master,
        Func<TParent, TKey> parentKeyGetter,
        Func<T, TKey> childParentIdGetter,
        Func<T, TKey> childIdGetter,
        Func<TKey, TKey>? keyNormalizer = null
    )
    {
        Parent = parent;

        Master = master;

        ParentKeyGetter = parentKeyGetter;

        ChildParentIdGetter = childParentIdGetter;

        ChildIdGetter = childIdGetter;

        ParentId = ParentKeyGetter(Parent);

        if (keyNormalizer != null)
            KeyNormalizer = keyNormalizer;

        // LookupGetter is only passed here, not called; the id dictionary is built on first read
        // of Lookup, All, Get or Contains.
        _Lookup = new Cached<ConcurrentDictionary<int, T>>(LookupGetter);

        // The lookup registry is created on first use of Lookups.
        _Lookups = ApplicationExtensions.GetLazy(() =>
        {
            return new OfItemsLookups(this);
        });

        _Displayable = new Selmelio.Core.Cached<T[]>(DisplayableGetter);

        _Ordered = new Selmelio.Core.Cached<T[]>(OrderedGetter);

        // The master's create, update, delete, list-order and refresh events are routed to the
        // OnMaster methods below.
        Master.Subscribe(CreateMasterCallback());

        // Any change signalled for the parent type triggers a full Invalidate of this category.
        Models.Subscribe<TParent>(OnMasterRefresh);
    }

    private Lazy<OfItemsLookups> _Lookups { get; }

    public OfItemsLookups Lookups => _Lookups.Value;

    #endregion

    #region OfItem Master Callback

    /// <summary>
    /// The argument order must match the OfItemOnCrud constructor: create, update, delete, list
    /// order, refresh.
    /// </summary>
    private OfItemOnCrud<T> CreateMasterCallback()
    {
        return new OfItemOnCrud<T>(
            OnMasterCreate,
            OnMasterUpdate,
            OnMasterDelete,
            OnMasterListOrderItemUpdated,
            OnMasterRefresh
        );
    }

    /// <summary>
    /// Only items belonging to this parent are added. TryAdd ignores an id already present, but the
    /// keyed lookups are still notified and the arrays and cacheables cleared.
    /// </summary>
    internal virtual void OnMasterCreate(T item)
    {
        // do not create lookup
        if (!_Lookup.IsValueCreated)
            return;

        if (!IsMatch(item))
            return;

        Lookup.TryAdd(item.Id, item);

        Lookups.OnCreate(item);

        InvalidateArrays();

        ClearLegacyLookups();
    }

    /// <summary>
    /// For example, with ParentId 5 an item is a member when IsEqual(5, its parent id) is true.
    /// </summary>
    public virtual bool IsMatch(T item)
    {
        return IsEqual(ParentId, ChildParentIdGetter(item));
    }

    /// <summary>
    /// Three outcomes. An item that now matches is added; one that still matches has its keyed
    /// lookups updated; one that stopped matching is removed. An item that never matched and still
    /// does not changes nothing, since TryRemove fails.
    /// </summary>
    internal virtual void OnMasterUpdate(T item)
    {
        // do not create lookup
        if (!_Lookup.IsValueCreated)
            return;

        // match
        if (IsMatch(item))
        {
            // An item that now belongs to this parent is added. The arrays are built again, as the
            // update may show or hide the item.
            if (Lookup.TryAdd(item.Id, item))
            {
                Lookups.OnCreate(item);
                ClearLegacyLookups();
            }
            else
            {
                Lookups.OnUpdate(item);
            }
            InvalidateArrays();
            return;
        }

        // An item that no longer matches this parent is dropped from the id lookup, the keyed
        // lookups, the arrays and the derived caches.
        T outItem;

        // dont match so remove
        if (Lookup.TryRemove(item.Id, out outItem))
        {
            Lookups.OnDelete(item);
            InvalidateArrays();
            ClearLegacyLookups();
        }
    }

    /// <summary>
    /// Ids of items belonging to other parents fail TryRemove and are ignored. Arrays and
    /// cacheables are cleared once after the loop, and only if at least one id was removed here.
    /// </summary>
    public virtual void OnMasterDelete(int[] ids)
    {
        // do not create lookup
        if (!_Lookup.IsValueCreated)
            return;

        var updated = false;

        foreach (var id in ids)
        {
            T item;

            // remove and raise IsUpdated
            if (Lookup.TryRemove(id, out item))
            {
                Lookups.OnDelete(item);
                updated = true;
            }
        }

        if (updated)
        {
            InvalidateArrays();

            ClearLegacyLookups();
        }
    }

    /// <summary>
    /// A list-order change affects only sorting, so membership and keyed lookups stay; the arrays
    /// are rebuilt only when the item belongs here.
    /// </summary>
    internal virtual void OnMasterListOrderItemUpdated(T item)
    {
        // do not create lookup
        if (!_Lookup.IsValueCreated)
            return;

        // if lookup contains id, invalidate arrays
        if (Lookup.ContainsKey(item.Id))
            InvalidateArrays();
    }

    /// <summary>
    /// Parent-type changes and master refreshes both end up here.
    /// </summary>
    internal virtual void OnMasterRefresh() { Invalidate(); }

    /// <summary>
    /// Runs arrays, then the id dictionary through ClearCache, then keyed lookups, then cacheables.
    /// The lookups rebuild from All on next read, so they follow the rebuilt id dictionary.
    /// </summary>
    public virtual void Invalidate()
    {
        // do not create lookup
        if (!_Lookup.IsValueCreated)
            return;

        InvalidateArrays();

        ClearCache();

        Lookups.OnRefresh();

        ClearLegacyLookups();
    }

    internal bool IsLookupCreated()
    {
        return _Lookup.IsValueCreated;
    }

    #endregion

    #region Lookup Generators

    private Cached<ConcurrentDictionary<int, T>> _Lookup { get; }

    public ConcurrentDictionary<int, T> Lookup => _Lookup.Value;

    /// <summary>
    /// Scans the whole master through AllGetter; if two items share an id, the first one enumerated
    /// is kept.
    /// </summary>
    protected virtual ConcurrentDictionary<int, T> LookupGetter()
    {
        var lookup = new ConcurrentDictionary<int, T>();

        var all = AllGetter();

        foreach (var item in all)
            lookup.TryAdd(item.Id, item);

        return lookup;
    }

    /// <summary>
    /// Once the id dictionary exists the arrays are always cleared. The dictionary and cacheables
    /// are dropped only while Models.IsRefreshEnabled is true; otherwise the current dictionary
    /// stays in use.
    /// </summary>
    public virtual void ClearCache()
    {
        // do not create lookup
        if (!_Lookup.IsValueCreated)
            return;

        InvalidateArrays();

        // do not execute if skipping
        if (!Models.IsRefreshEnabled)
            return;

        _Lookup.Invalidate();

        ClearLegacyLookups();
    }

    /// <summary>
    /// Both arrays go together because Displayable is built from Ordered. The subclass hook runs
    /// last.
    /// </summary>
    public void InvalidateArrays()
    {
        _Ordered.Invalidate();

        _Displayable.Invalidate();

        OnInvalidateArrays();
    }

    /// <summary>
    /// Override point for subclasses holding their own derived arrays; called on every
    /// InvalidateArrays.
    /// </summary>
    public virtual void OnInvalidateArrays()
    {

    }

    #endregion

    #region Legacy Lookups

    /// <summary>
    /// Each registered cacheable rebuilds through its getter on next read.
    /// </summary>
    public void ClearLegacyLookups()
    {
        foreach (var cacheable in Cacheables)
        {
            cacheable.Invalidate();
        }
    }

    private ConcurrentBag<Cached> Cacheables { get; } = new ConcurrentBag<Cached>();

    /// <summary>
    /// The returned Cached is cleared whenever membership changes or Invalidate runs. Callers keep
    /// it to read the value. Registrations are never removed.
    /// </summary>
    public Cached<TLookup> AddCacheable<TLookup>(Func<TLookup> getter)
    {
        var cached = new Cached<TLookup>(getter);

        Cacheables.Add(cached);

        return cached;
    }

    #endregion

    #region All

    /// <summary>
    /// Unordered values of the id dictionary, built on first access; Ordered gives list order.
    /// </summary>
    public virtual IEnumerable<T> All => _Lookup.Value.Values;

    /// <summary>
    /// Cost grows with the size of the whole master, not just this parent's items.
    /// </summary>
    public virtual IEnumerable<T> AllGetter()
    {
        return Master.All.Values.Where(IsMatch);
    }

    #endregion

    #region Displayable

    private Cached<T[]> _Displayable { get; }

    public T[] Displayable => _Displayable.Value;

    /// <summary>
    /// Reading Ordered here builds it if needed; list order is kept and only enabled items remain.
    /// </summary>
    public virtual T[] DisplayableGetter()
    {
        return Ordered.Where(i => i.IsEnabled).ToArray();
    }

    #endregion

    #region Get

    /// <summary>
    /// Reads build the id dictionary if it does not exist yet.
    /// </summary>
    public T Get(int id)
    {
        return _Lookup.Value.Get(id);
    }

    public bool Get(int id, out T item)
    {
        return _Lookup.Value.TryGetValue(id, out item);
    }

    #endregion

    #region Delete

    /// <summary>
    /// The master is changed first. If it refuses, local state is untouched and errorMessage is the
    /// master's. On success the item is removed from the id dictionary and keyed lookups directly,
    /// without waiting for a callback.
    /// </summary>
    public virtual bool Delete(T item, out string errorMessage)
    {
        // delete item in master
        var result = Master.Delete(item, out errorMessage);

        // not successful
        if (!result)
            return false;

        // remove this == master
        if (_Lookup.IsValueCreated)
        {
            if (_Lookup.Value.ContainsKey(item.Id))
            {
                _Lookup.Value.TryRemove(item.Id, out _);

                Lookups.OnDelete(item);
            }
        }

        // clear item cache
        InvalidateArrays();

        return true;
    }

    /// <summary>
    /// An empty array succeeds with a null errorMessage and never reaches the master.
    /// </summary>
    public virtual bool Delete(T[] items, out string errorMessage)
    {
        if (items.Length == 0)
        {
            errorMessage = null;

            return true;
        }

        // delete in master
        var result = Master.Delete(items, out errorMessage);

        // not successful
        if (!result)
            return false;

        // remove from lookup
        if (_Lookup.IsValueCreated)
        {
            foreach (var item in items)
            {
                if (_Lookup.Value.ContainsKey(item.Id))
                {
                    _Lookup.Value.TryRemove(item.Id, out _);
                }

                Lookups.OnDelete(items);
            }
        }

        // clear item cache
        InvalidateArrays();

        return true;
    }

    #endregion

    #region Contains

    public bool Contains(int id)
    {
        return _Lookup.Value.ContainsKey(id);
    }

    #endregion

    #region Generate Token

    /// <summary>
    /// Each item whose field is empty gets its own fresh token from the master, written through the
    /// item's Data.
    /// </summary>
    public void GenerateTokensOn(string field)
    {
        foreach (var item in All.Where(i => i.Data.Get(field).IsEmpty()))
            item.Data.Update(field, GenerateNewToken(field));
    }

    public string GenerateNewToken(string field)
    {
        return Master.GenerateNewToken(field);
    }

    #endregion

    #region Ordered

    private Cached<T[]> _Ordered { get; }

    public T[] Ordered => _Ordered.Value;

    /// <summary>
    /// Gets the items sorted by their list order under <see cref="ListOrderKey"/>, lowest first.
    /// </summary>
    public virtual T[] OrderedGetter()
    {
        // OrderBy is stable, so items with equal order values keep the id dictionary's enumeration
        // order. For example, orders 2, 0, 1 come out as 0, 1, 2.
        return All.OrderBy(t => t.ListOrders.Get(ListOrderKey)).ToArray();
    }

    /// <summary>
    /// Sets the list order of the item being placed before the target item, or at the end when not specified.
    /// </summary>
    public virtual void SetListOrder(T item, T before)
    {
        lock (SetListOrderLocker)
        {
            var currentOrders = OrderedGetter();

            var newOrders = currentOrders.SetListOrder(item, before);

            // update all
            var index = 0;

            foreach (var i in newOrders)
            {
                i.ListOrders.Update(ListOrderKey, index);

                index++;
            }

            InvalidateArrays();
        }
    }

    /// <summary>
    /// One lock object per category instance; reorders in different categories do not block each
    /// other.
    /// </summary>
    private object SetListOrderLocker = new object();

    #endregion

    #region Lookup Class

    /// <summary>
    /// Keys that the IsEmpty extension reports as empty are not indexed.
    /// </summary>
    public class ByStringLookup : OfItemsLookup<string>
    {
        public ByStringLookup(
            OfItemsCategoryBase<TKey, TParent, T> master,
            Func<T, string> keyGetter,
            Func<string, string>? keyNormalizer = null
        ) :
            base(master, keyGetter, keyNormalizer)
        {

        }

        public override bool IsValid(string key)
        {
            return !key.IsEmpty();
        }
    }

    /// <summary>
    /// An integer key of 0 is treated as no key and not indexed.
    /// </summary>
    public class ByIntegerLookup : OfItemsLookup<int>
    {
        public ByIntegerLookup(
            OfItemsCategoryBase<TKey, TParent, T> master,
            Func<T, int> keyGetter,
            Func<int, int>? keyNormalizer = null
        ) :
            base(master, keyGetter, keyNormalizer)
        {

        }

        public override bool IsValid(int key)
        {
            return key != 0;
        }
    }

    /// <summary>
    /// Maps each normalized key to a single item of the category, built from the category's All.
    /// Keyed changes arrive through OfItemsLookups.
    /// </summary>
    public class OfItemsLookup<TTKey> : Selmelio.Database.Collections.OfItems<T>.OfItemsLookup<TTKey>, IItemsLookup<T, TTKey>
    {
        #region Members

        private OfItemsCategoryBase<TKey, TParent, T> Master { get; }

        private Func<T, TTKey> KeyGetter { get; }

        private Func<TTKey, TTKey> KeyNormalizer { get; }

        #endregion

        #region Constructor

        public OfItemsLookup(
            OfItemsCategoryBase<TKey, TParent, T> master,
            Func<T, TTKey> keyGetter,
            Func<TTKey, TTKey>? keyNormalizer = null
        )
        {
            Master = master;

            KeyGetter = keyGetter;

            // May stay null; NormalizeKey then returns keys unchanged.
            KeyNormalizer = keyNormalizer;

            _All = new Cached<ConcurrentDictionary<TTKey, T>>(AllGetter);
        }

        private Cached<ConcurrentDictionary<TTKey, T>> _All { get; }

        private ConcurrentDictionary<TTKey, T> All => _All.Value;

        #endregion

        #region Getter

        /// <summary>
        /// Items are indexed in parallel. When two items share a key, TryAdd keeps whichever thread
        /// added first, so which one wins is not fixed.
        /// </summary>
        private ConcurrentDictionary<TTKey, T> AllGetter()
        {
            var all = new ConcurrentDictionary<TTKey, T>();

            Parallel.ForEach(Master.All, item =>
            {
                if (GetKey(item, out var key))
                    all.TryAdd(NormalizeKey(key), item);
            });

            return all;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Base rule rejects only null; for value-type keys every key passes unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool IsValid(TTKey key)
        {
            return key != null;
        }

        private TTKey NormalizeKey(TTKey key)
        {
            return KeyNormalizer == null ? key : KeyNormalizer(key);
        }

        public void Invalidate()
        {
            _All.Invalidate();
        }

        #endregion

        #region TryGetValue

        /// <summary>
        /// The query goes through the same normalizer as the stored keys, so it matches them under
        /// the same rule.
        /// </summary>
        public virtual bool TryGetValue(TTKey key, out T item)
        {
            return All.TryGetValue(NormalizeKey(key), out item);
        }

        /// <summary>
        /// Completes synchronously with a ready task; a miss yields a result built from an empty
        /// string.
        /// </summary>
        public virtual Task<AsyncResult<T>> TryGetValue(TTKey key)
        {
            if (All.TryGetValue(NormalizeKey(key), out var item))
                return Task.FromResult(new AsyncResult<T>(item));

            return Task.FromResult(new AsyncResult<T>(string.Empty));
        }

        #endregion

        #region Updates

        public void OnCreate(T item)
        {
            OnCreateOrUpdate(item);
        }

        /// <summary>
        /// Finding the old entry scans every entry, so each update costs time in proportion to the
        /// lookup's size.
        /// </summary>
        public void OnUpdate(T item)
        {
            // The key may have changed, so the item's old entry goes first.
            if (_All.IsValueCreated)
                foreach (var entry in All.Where(e => e.Value.Id == item.Id))
                    All.TryRemove(entry);

            OnCreateOrUpdate(item);
        }

        /// <summary>
        /// The key is normalized before IsValid sees it.
        /// </summary>
        private bool GetKey(T item, out TTKey key)
        {
            key = NormalizeKey(KeyGetter(item));

            return IsValid(key);
        }

        /// <summary>
        /// TryAdd leaves an existing entry for that key in place.
        /// </summary>
        private void OnCreateOrUpdate(T item)
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            if (GetKey(item, out var key))
                All.TryAdd(key, item);
        }

        public void OnRefresh()
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            Invalidate();
        }

        /// <summary>
        /// Removes the entry under the key computed from the item now; an invalid key removes
        /// nothing.
        /// </summary>
        public void OnDelete(T item)
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            if (GetKey(item, out var key))
                All.TryRemove(key, out _);
        }

        public void OnDelete(T[] items)
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            foreach (var item in items)
            {
                if (GetKey(item, out var key))
                    All.TryRemove(key, out _);
            }
        }

        #endregion

        #region Operations

        public bool ContainsKey(TTKey key)
        {
            return All.ContainsKey(NormalizeKey(key));
        }

        /// <summary>
        /// A snapshot of the keys; reading it builds the lookup if needed.
        /// </summary>
        public TTKey[] Keys()
        {
            return All.Keys.ToArray();
        }

        #endregion
    }

    /// <summary>
    /// Keys that IsEmpty reports as empty form no group.
    /// </summary>
    public class ByStringLookupGroup : OfItemsLookupGroup<string>
    {
        public ByStringLookupGroup(
            OfItemsCategoryBase<TKey, TParent, T> master,
            Func<T, string> keyGetter,
            Func<string, string>? keyNormalizer = null
        ) :
            base(master, keyGetter, keyNormalizer)
        {

        }

        public override bool IsValid(string key)
        {
            return !key.IsEmpty();
        }
    }

    /// <summary>
    /// Items whose key is 0 form no group.
    /// </summary>
    public class ByIntegerLookupGroup : OfItemsLookupGroup<int>
    {
        public ByIntegerLookupGroup(
            OfItemsCategoryBase<TKey, TParent, T> master,
            Func<T, int> keyGetter,
            Func<int, int>? keyNormalizer = null
        ) :
            base(master, keyGetter, keyNormalizer)
        {

        }

        public override bool IsValid(int key)
        {
            return key != 0;
        }
    }

    /// <summary>
    /// Maps each normalized key to a dictionary by id of all the category's items sharing that key,
    /// so one key can hold many items.
    /// </summary>
    public class OfItemsLookupGroup<TTKey> : Selmelio.Database.Collections.OfItems<T>.OfItemsLookupGroup<TTKey>, IItemsLookupGroup<T, TTKey>
    {
        #region Members

        private OfItemsCategoryBase<TKey, TParent, T> Master { get; }

        public Func<T, TTKey> KeyGetter { get; }

        public Func<TTKey, TTKey> KeyNormalizer { get; }

        #endregion

        #region Constructor

        public OfItemsLookupGroup(
            OfItemsCategoryBase<TKey, TParent, T> master,
            Func<T, TTKey> keyGetter,
            Func<TTKey, TTKey>? keyNormalizer = null
        )
        {
            Master = master;

            KeyGetter = keyGetter;

            KeyNormalizer = keyNormalizer;

            _All = new Cached<ConcurrentDictionary<TTKey, ConcurrentDictionary<int, T>>>(AllGetter);
        }

        private Cached<ConcurrentDictionary<TTKey, ConcurrentDictionary<int, T>>> _All { get; }

        private ConcurrentDictionary<TTKey, ConcurrentDictionary<int, T>> All => _All.Value;

        #endregion

        #region Getter

        /// <summary>
        /// GroupBy yields each key once, so each TryAdd succeeds. Groups whose key fails IsValid
        /// are dropped, and groups are filled in parallel.
        /// </summary>
        private ConcurrentDictionary<TTKey, ConcurrentDictionary<int, T>> AllGetter()
        {
            var all = new ConcurrentDictionary<TTKey, ConcurrentDictionary<int, T>>();

            Parallel.ForEach(Master.All.GroupBy(i => GetKey(i)), group =>
            {
                if (IsValid(group.Key))
                {
                    var subset = new ConcurrentDictionary<int, T>();

                    foreach (var item in group)
                        subset.TryAdd(item.Id, item);

                    all.TryAdd(group.Key, subset);
                }
            });

            return all;
        }

        #endregion

        #region Helpers

        public virtual bool IsValid(TTKey key)
        {
            return key != null;
        }

        private TTKey NormalizeKey(TTKey key)
        {
            return KeyNormalizer == null ? key : KeyNormalizer(key);
        }

        public void Invalidate()
        {
            _All.Invalidate();
        }

        #endregion

        #region Operations

        /// <summary>
        /// True while the group of the key holds an item; a group emptied by deletes holds none.
        /// </summary>
        public bool ContainsKey(TTKey key)
        {
            return All.TryGetValue(NormalizeKey(key), out var subset) && !subset.IsEmpty;
        }

        /// <summary>
        /// Unlike ContainsKey, this returns true with an empty array for a group emptied by
        /// deletes.
        /// </summary>
        public virtual bool TryGetValue(TTKey key, out T[] items)
        {
            if (!All.TryGetValue(NormalizeKey(key), out var subset))
            {
                items = null;

                return false;
            }

            items = subset.Values.ToArray();

            return true;
        }

        #endregion

        #region Updates

        public void OnCreate(T item)
        {
            OnCreateOrUpdate(item);
        }

        /// <summary>
        /// The item's old group is unknown, so every group is asked to drop its id before it is
        /// added under its current key.
        /// </summary>
        public void OnUpdate(T item)
        {
            // The key may have changed, so the item leaves the group of its old key first.
            if (_All.IsValueCreated)
                foreach (var group in All.Values)
                    group.TryRemove(item.Id, out _);

            OnCreateOrUpdate(item);
        }

        /// <summary>
        /// Unvalidated form used by GroupBy; callers filter invalid keys afterwards.
        /// </summary>
        private TTKey GetKey(T item)
        {
            return NormalizeKey(KeyGetter(item));
        }

        private bool GetKey(T item, out TTKey key)
        {
            key = NormalizeKey(KeyGetter(item));

            return IsValid(key);
        }

        private void OnCreateOrUpdate(T item)
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            // An item with a key not seen before starts the group of that key.
            if (GetKey(item, out var key))
                All.GetOrAdd(key, _ => new ConcurrentDictionary<int, T>()).TryAdd(item.Id, item);
        }

        public void OnRefresh()
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            Invalidate();
        }

        /// <summary>
        /// The group stays even when emptied, which is why ContainsKey also checks IsEmpty.
        /// </summary>
        public void OnDelete(T item)
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            if (GetKey(item, out var key) && All.TryGetValue(key, out var subset))
                subset.TryRemove(item.Id, out _);
        }

        /// <summary>
        /// Grouping first means each group's dictionary is looked up once for all the items sharing
        /// its key.
        /// </summary>
        public void OnDelete(T[] items)
        {
            // do not create lookup
            if (!_All.IsValueCreated)
                return;

            // get groups
            var groups = items.GroupBy(i => GetKey(i))
                .Where(g => IsValid(g.Key))
                .ToArray();

            foreach (var group in groups)
            {
                // matching subset
                if (All.TryGetValue(group.Key, out var subset))
                {
                    // remove each item
                    foreach (var item in group.ToArray())
                        subset.TryRemove(item.Id, out _);
                }
            }
        }

        /// <summary>
        /// Hands out the stored inner dictionary itself, so changes made through it change the
        /// lookup.
        /// </summary>
        public bool TryGetDictionary(TTKey key, out ConcurrentDictionary<int, T> d)
        {
            return All.TryGetValue(NormalizeKey(key), out d);
        }

        public TTKey[] Keys()
        {
            return All.Keys.ToArray();
        }

        /// <summary>
        /// A missing key counts as 0.
        /// </summary>
        public int Count(TTKey key)
        {
            if (!All.TryGetValue(NormalizeKey(key), out var hash))
                return 0;

            return hash.Count;
        }

        #endregion
    }

    /// <summary>
    /// Registry of a category's keyed lookups and cached lookups. Every Create or CreateGroup call
    /// registers a new instance, and none is ever removed.
    /// </summary>
    public class OfItemsLookups
    {
        #region Members

        private OfItemsCategoryBase<TKey, TParent, T> Master { get; }

        private ConcurrentBag<IItemsLookup<T>> All { get; } = new ConcurrentBag<IItemsLookup<T>>();

        /// <summary>
        /// Cached values built by callers from the lookups; cleared after creates, deletes and
        /// invalidations.
        /// </summary>
        private ConcurrentBag<Cached> CachedLookups { get; } = new ConcurrentBag<Cached>();

        #endregion

        #region Constructor

        public OfItemsLookups(OfItemsCategoryBase<TKey, TParent, T> master)
        {
            Master = master;
        }

        #region String Key

        public OfItemsLookup<string> Create(Func<T, string> keyGetter, Func<string, string>? keyNormalizer = null)
        {
            var l = new ByStringLookup(Master, keyGetter, keyNormalizer);

            All.Add(l);

            return l;
        }

        #endregion

        #region Integer Key

        public OfItemsLookup<int> Create(Func<T, int> keyGetter, Func<int, int>? keyNormalizer = null)
        {
            var l = new ByIntegerLookup(Master, keyGetter, keyNormalizer);

            All.Add(l);

            return l;
        }

        #endregion

        #region Generic Key

        public OfItemsLookup<TTKey> Create<TTKey>(Func<T, TTKey> keyGetter, Func<TTKey, TTKey>? keyNormalizer = null)
        {
            var l = new OfItemsLookup<TTKey>(Master, keyGetter, keyNormalizer);

            All.Add(l);

            return l;
        }

        #endregion

        #region String Key List

        public OfItemsLookupGroup<string> CreateGroup(Func<T, string> keyGetter, Func<string, string>? keyNormalizer = null)
        {
            var l = new ByStringLookupGroup(Master, keyGetter, keyNormalizer);

            All.Add(l);

            return l;
        }

        #endregion

        #region Integer Key List

        public OfItemsLookupGroup<int> CreateGroup(Func<T, int> keyGetter, Func<int, int>? keyNormalizer = null)
        {
            var l = new ByIntegerLookupGroup(Master, keyGetter, keyNormalizer);

            All.Add(l);

            return l;
        }

        #endregion

        #region Generic Key List

        public OfItemsLookupGroup<TTKey> CreateGroup<TTKey>(Func<T, TTKey> keyGetter, Func<TTKey, TTKey>? keyNormalizer = null)
        {
            var l = new OfItemsLookupGroup<TTKey>(Master, keyGetter, keyNormalizer);

            All.Add(l);

            return l;
        }

        #endregion

        #endregion

        #region Operations

        /// <summary>
        /// ToArray takes a snapshot, so lookups registered concurrently do not disturb the loop.
        /// </summary>
        public void OnCreate(T item)
        {
            // call each "updated", in case tracking something else than id/key
            foreach (var i in All.ToArray())
                i.OnCreate(item);

            ClearCachedLookups();
        }

        public void OnUpdate(T item)
        {
            // call each "updated", in case tracking something else than id/key
            foreach (var i in All.ToArray())
                i.OnUpdate(item);
        }

        public void OnDelete(T item)
        {
            foreach (var i in All.ToArray())
                i.OnDelete(item);

            ClearCachedLookups();
        }

        /// <summary>
        /// Batches of more than 9 items drop every lookup for a rebuild instead; 10 deletions cause
        /// a full rebuild, 9 are removed one by one.
        /// </summary>
        public void OnDelete(T[] items)
        {
            if(items.Length > 9)
            {
                Invalidate();
                return;
            }

            foreach (var i in All.ToArray())
                i.OnDelete(items);

            ClearCachedLookups();
        }

        public void OnRefresh()
        {
            Invalidate();
        }

        public void Invalidate()
        {
            foreach (var i in All.ToArray())
                i.Invalidate();

            ClearCachedLookups();
        }

        public void ClearCachedLookups()
        {
            foreach (var i in CachedLookups.ToArray())
                i.Invalidate();
        }

        #endregion

        #region Cached Lookup

        /// <summary>
        /// The returned Cached is cleared on create, delete, refresh and Invalidate.
        /// </summary>
        public Cached<TLookup> AddCachedLookup<TLookup>(Func<TLookup> getter)
        {
            var lookup = new Cached<TLookup>(getter);

            CachedLookups.Add(lookup);

            return lookup;
        }

        #endregion
    }

    #endregion
}

/// <summary>
/// Wraps the five CRUD callbacks in the collection library's callback type, passing them to the
/// base unchanged.
/// </summary>
public class OfItemOnCrud<T> : Selmelio.Database.Collections.OfItemOnCrud<T> where T : Selmelio.Database.Collections.OfItem
{
    /// <summary>
    /// With a single callback, only create and refresh run it; update, delete and list-order events
    /// do nothing.
    /// </summary>
    public OfItemOnCrud(
            Action callback
        )
        : this(
            (item) => { callback(); },
            (item) => { },
            (item) => { },
            (item) => { },
            callback

        )
    { }

    public OfItemOnCrud(
            Action<T> onCreate,
            Action<T> onUpdate,
            Action<int[]> onDelete,
            Action<T> onListOrderUpdated,
            Action onRefresh
        )
        : base
        (
            onCreate,
            onUpdate,
            onDelete,
            onListOrderUpdated,
            onRefresh
        )
    { }
}

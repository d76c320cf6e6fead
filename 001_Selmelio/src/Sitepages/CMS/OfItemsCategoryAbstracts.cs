/*
 * Keeps the part of a master item collection that belongs to one parent, read through lazily built
 * caches: an id dictionary taken from the master's lookup grouped by parent id, a list-ordered
 * array, an enabled-only array derived from it, and any number of keyed lookups and lookup groups.
 * The constructor subscribes to the master's create, update, delete, list-order and refresh
 * callbacks and registers OnMasterRefresh with Models for TParent. Each handler then patches or
 * resets these caches in step. Handlers do nothing until the id dictionary has been read once,
 * because a later read builds it fresh from the master lookup. Derived caches registered through
 * AddCacheable or AddCachedLookup are reset when items join or leave the set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Database.Collections;

namespace Selmelio.Sitepages.CMS
{
    public abstract partial class OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel>
        where T : TAbstract
        where TModel : TAbstractModel
        where TAbstract : OfItem
        where TAbstractModel : OfItemModel<TAbstract>
        where TParent : OfItem
    {
        /// <summary>
        /// Field of each item's ListOrders that OrderedGetter sorts by, SetListOrder writes and
        /// LastListOrder reads; changing it only affects arrays built afterwards.
        /// </summary>
        public string ListOrderKey { get; set; } = DefaultListOrderKey;
        public const string DefaultListOrderKey = "listorder";
        /// <summary>
        /// Remembers the highest list order handed out, so GetNextListOrder keeps counting up
        /// without rereading Ordered; InvalidateArrays does not reset it.
        /// </summary>
        private Int32? _LastListOrder = null;

        public iWebsite WEBSITE { get => Master.WEBSITE; }
        public OfItemsAbstracts< TAbstract, TAbstractModel> Master { get; }
        public TParent Parent { get; }
        public Int32 ParentId { get; }
        public String ParentIdKey { get; }
        public OfItems<TAbstract>.OfItemsLookupGroup<Int32> MasterLookup { get; }

        private ConcurrentBag<Cached> Cacheables { get; } = new ConcurrentBag<Cached>();

        /// <summary>
        /// Every cache is created before the two subscriptions, so a callback that arrives during
        /// construction already finds its Cached fields set.
        /// </summary>
        public OfItemsCategoryAbstracts(TParent parent, OfItemsAbstracts<TAbstract, TAbstractModel> master, String parentIdKey, OfItems<TAbstract>.OfItemsLookupGroup<Int32> masterLookup)
        {
            this.Parent = parent;
            this.Master = master;
            this.ParentId = parent.Id;
            this.ParentIdKey = parentIdKey;
            this.MasterLookup = masterLookup;
            this._Lookup = new Cached<ConcurrentDictionary<Int32, T>>(LookupGetter);
            this._Lookups = ApplicationExtensions.GetLazy<OfItemsLookups>(() => new OfItemsLookups(this));
            this._Displayable = new Cached<T[]>(DisplayableGetter);
            this._Ordered = new Cached<T[]>(OrderedGetter);
            this.Master.Subscribe(CreateMasterCallback());
            Models.Subscribe<TParent>(OnMasterRefresh);
        }

        private Lazy<OfItemsLookups> _Lookups { get; }
        public OfItemsLookups Lookups { get => _Lookups.Value; }

        /// <summary>
        /// The `as T` casts turn master items of another TAbstract subtype into null, and the
        /// create, update and list-order handlers return early on null. Deletes pass only ids,
        /// which Lookup simply does not hold for other subtypes.
        /// </summary>
        private OfItemOnCrud<TAbstract> CreateMasterCallback()
        {
            return new OfItemOnCrud<TAbstract>(
                i => OnMasterCreate(i as T),
                i => OnMasterUpdate(i as T),
                OnMasterDelete,
                i => OnMasterListOrderItemUpdated(i as T),
                OnMasterRefresh
            );
        }

        /// <summary>
        /// An unread Lookup needs no patching, since LookupGetter takes the item from MasterLookup
        /// on first read. A matching item goes into Lookup and every keyed lookup, and both arrays
        /// and all derived caches are reset.
        /// </summary>
        internal virtual void OnMasterCreate(T item)
        {
            if (!this._Lookup.IsValueCreated) return;
            if (item == null) return;
            if (IsMatch(item))
            {
                this.Lookup.TryAdd(item.Id, item);
                this.Lookups.OnCreate(item);
                this.InvalidateArrays();
                this.ClearLegacyLookups();
            }
        }
        /// <summary>
        /// Compares the parent id stored in the item's Data under ParentIdKey with this parent's
        /// Id. With ParentId 7, an item whose ParentIdKey value is 7 matches and one with 8 does
        /// not.
        /// </summary>
        public virtual Boolean IsMatch(T item)
        {
            return this.ParentId == item.Data.Get<Int32>(this.ParentIdKey);
        }
        internal virtual void OnMasterUpdate(T item)
        {
            if (!this._Lookup.IsValueCreated) return;
            if (item == null) return;
            // An item that now belongs to this parent is added. The arrays are built again, as the
            // update may show or hide the item.
            if (IsMatch(item))
            {
                // TryAdd succeeds only when the item was not held yet, meaning it has just moved
                // under this parent; otherwise it was already here and only its lookup keys are
                // refreshed.
                if (this.Lookup.TryAdd(item.Id, item))
                {
                    this.Lookups.OnCreate(item);
                    this.ClearLegacyLookups();
                }
                else
                {
                    this.Lookups.OnUpdate(item);
                }
                this.InvalidateArrays();
                return;
            }
            // The item no longer matches this parent, so it is dropped from Lookup, Lookups, the
            // arrays and the derived caches.
            if (this.Lookup.TryRemove(item.Id, out _))
            {
                this.Lookups.OnDelete(item);
                this.InvalidateArrays();
                this.ClearLegacyLookups();
            }
        }
        /// <summary>
        /// Ids this parent does not hold are ignored. The flag makes a batch of deletes reset the
        /// arrays and derived caches once, and only if at least one id was removed.
        /// </summary>
        public virtual void OnMasterDelete(Int32[] ids)
        {
            if (!this._Lookup.IsValueCreated) return;
            Boolean updated = false;
            foreach (var id in ids)
            {
                if (this.Lookup.TryRemove(id, out T item))
                {
                    this.Lookups.OnDelete(item);
                    updated = true;
                }
            }
            if (updated)
            {
                this.InvalidateArrays();
                this.ClearLegacyLookups();
            }
        }
        /// <summary>
        /// A list order change leaves membership and lookup keys as they were, so only the sorted
        /// and enabled arrays are reset, and only when the item belongs to this parent.
        /// </summary>
        internal virtual void OnMasterListOrderItemUpdated(T item)
        {
            if (!this._Lookup.IsValueCreated) return;
            if (item == null) return;
            if (Lookup.ContainsKey(item.Id))
            {
                this.InvalidateArrays();
            }
        }
        internal virtual void OnMasterRefresh()
        {
            Invalidate();
        }

        /// <summary>
        /// Returns early if Lookup was never read, since there is nothing built to reset.
        /// ClearCache may keep Lookup, but the keyed lookups and derived caches are always reset
        /// afterwards.
        /// </summary>
        public virtual void Invalidate()
        {
            if (!this._Lookup.IsValueCreated) return;
            this.InvalidateArrays();
            this.ClearCache();
            this.Lookups.OnRefresh();
            this.ClearLegacyLookups();
        }

        internal Boolean IsLookupCreated()
        {
            return _Lookup.IsValueCreated;
        }

        private Cached<ConcurrentDictionary<Int32, T>> _Lookup { get; }
        public ConcurrentDictionary<Int32, T> Lookup { get => _Lookup.Value; }
        /// <summary>
        /// Takes the master's items for this parent id and keeps only those of type T, keyed by Id.
        /// A parent with no entry in MasterLookup gets an empty dictionary, not null.
        /// </summary>
        internal virtual ConcurrentDictionary<Int32, T> LookupGetter()
        {
            if (!MasterLookup.TryGetValue(ParentId, out TAbstract[] items))
                return new ConcurrentDictionary<Int32, T>();
            var dictionary = new ConcurrentDictionary<Int32, T>();
            foreach (var d in items)
                if (d is T item)
                    dictionary.TryAdd(item.Id, item);
            return dictionary;
        }

        /// <summary>
        /// The arrays are reset in every case, but Lookup and the derived caches only while
        /// Models.IsRefreshEnabled is true; otherwise the current Lookup contents stay in use.
        /// </summary>
        public virtual void ClearCache()
        {
            if (!this._Lookup.IsValueCreated) return;
            this.InvalidateArrays();
            if (!Models.IsRefreshEnabled) return;
            this._Lookup.Invalidate();
            this.ClearLegacyLookups();
        }
        public void InvalidateArrays()
        {
            this._Ordered.Invalidate();
            this._Displayable.Invalidate();
        }
        public void ClearLegacyLookups()
        {
            foreach (var c in Cacheables)
                c.Invalidate();
        }
        /// <summary>
        /// Wraps a getter in a Cached and registers it, so ClearLegacyLookups resets it whenever
        /// items join or leave this parent.
        /// </summary>
        public Cached<TLookup> AddCacheable<TLookup>(Func<TLookup> getter)
        {
            var cacheable = new Cached<TLookup>(getter);
            Cacheables.Add(cacheable);
            return cacheable;
        }




        /// <summary>
        /// A live view of Lookup's values; reading it builds Lookup if needed. Callers that change
        /// the set while iterating should snapshot it first, as ToHtml does with ToArray.
        /// </summary>
        public virtual IEnumerable<T> All { get => _Lookup.Value.Values; }

        // Used to cache all enabled items so that we can easily ignore disabled items

        private Cached<T[]> _Displayable { get; }
        public T[] Displayable { get => _Displayable.Value; }
        /// <summary>
        /// Filters Ordered, so enabled items keep their list order; this is why InvalidateArrays
        /// resets both arrays together.
        /// </summary>
        public virtual T[] DisplayableGetter()
        {
            return Ordered.Where(i => i.IsEnabled).ToArray();
        }



        public T Get(Int32 id)
            => _Lookup.Value.Get(id);
        /// <summary>
        /// Unlike Get, reports through the return value whether the id is held, with item set to
        /// default when it is not.
        /// </summary>
        public Boolean Get(Int32 id, out T item)
            => _Lookup.Value.TryGetValue(id, out item);

        /// <summary>
        /// The master deletes first; if it fails, nothing here changes and its error message is
        /// passed on. The item leaves the keyed lookups before Lookup, and only when Lookup is
        /// already built, so a delete never forces a build.
        /// </summary>
        public virtual Boolean Delete(T item, out String errorMessage)
        {
            if (!((OfItems<TAbstract>)Master).Delete(item, out errorMessage))
                return false;

            if (_Lookup.IsValueCreated && _Lookup.Value.ContainsKey(item.Id))
            {
                this.Lookups.OnDelete(item);
                _Lookup.Value.TryRemove(item.Id, out _);
            }
            return true;
        }
        /// <summary>
        /// Reading Lookup here builds it from MasterLookup if it was never read.
        /// </summary>
        public Boolean Contains(Int32 id)
        {
            return _Lookup.Value.ContainsKey(id);
        }

        public virtual String ToHtml(String itemTemplate)
        {
            var html = new StringBuilder();
            foreach (var item in this.All.ToArray())
                html.Append(item.ToHtml(itemTemplate));
            return html.ToString();
        }
        /// <summary>
        /// Only items whose field is empty get a new token, each written through its DatastoreItem;
        /// items that already hold a value are left untouched.
        /// </summary>
        public void GenerateTokensOn(String field)
        {
            foreach (var item in this.All.Where(i => i.Data.Get(field).IsEmpty()))
                item.DatastoreItem.Update(field, GenerateNewToken(field));
        }
        public String GenerateNewToken(String field)
        {
            return Master.GenerateNewToken(field);
        }
        /// <summary>
        /// The first call reads the last element of Ordered, which holds the highest value under
        /// ListOrderKey, and keeps it; with no items it starts from 0. With orders 0, 1 and 5 it
        /// returns 5.
        /// </summary>
        private Int32 LastListOrder()
        {
            if (_LastListOrder.HasValue)
                return _LastListOrder.Value;
            if (Ordered.Length == 0)
            {
                _LastListOrder = 0;
                return 0;
            }
            _LastListOrder = Ordered[Ordered.Length - 1].ListOrders.Get(ListOrderKey);
            return _LastListOrder.Value;
        }
        /// <summary>
        /// Moves the remembered value forward, so repeated calls give distinct values: after a last
        /// order of 5 they return 6, then 7.
        /// </summary>
        private Int32 GetNextListOrder()
        {
            var order = LastListOrder() + 1;
            _LastListOrder = order;
            return order;
        }

        /// <summary>
        /// The master applies the model first; then each keyed lookup is refreshed, because the
        /// changed fields may alter the item's keys.
        /// </summary>
        public virtual void Update(T item, TModel data)
        {
            Master.Update(item, data);
            Lookups.OnUpdate(item);
        }

        private Cached<T[]> _Ordered { get; }
        public T[] Ordered { get => _Ordered.Value; }
        /// <summary>
        /// Sorts All by its ListOrderKey value. OrderBy is stable, so items with equal values keep
        /// Lookup's enumeration order.
        /// </summary>
        public virtual T[] OrderedGetter()
        {
            return All.OrderBy(t => t.ListOrders.Get(ListOrderKey)).ToArray();
        }

        private object SetListOrderLocker = new object();
        /// <summary>
        /// The lock makes two reorders on this category run one after the other. A fresh
        /// OrderedGetter result is used instead of the cached Ordered, so earlier writes are seen.
        /// The items SetListOrder returns are numbered again from 0, so three items with orders 3,
        /// 10 and 12 end up with 0, 1 and 2.
        /// </summary>
        public virtual void SetListOrder(T item, T before)
        {
            lock (SetListOrderLocker)
            {
                var items = OrderedGetter().SetListOrder(item, before);
                var order = 0;
                foreach (var i in items)
                {
                    i.ListOrders.Update(this.ListOrderKey, order);
                    order++;
                }

                InvalidateArrays();
            }
        }









        /// <summary>
        /// Empty strings count as invalid keys, so items whose key is empty are left out of the
        /// lookup.
        /// </summary>
        public class ByStringLookup : OfItemsLookup<String>
        {
            public ByStringLookup(OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> master, Func<T, String> keyGetter, Func<String, String> keyNormalizer = null) : base(master, keyGetter, keyNormalizer) { }
            public override Boolean IsValid(String key)
            {
                return !key.IsEmpty();
            }
        }
        /// <summary>
        /// Zero counts as an invalid key, so items whose key is 0 are left out of the lookup.
        /// </summary>
        public class ByIntegerLookup : OfItemsLookup<Int32>
        {
            public ByIntegerLookup(OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> master, Func<T, Int32> keyGetter, Func<Int32, Int32> keyNormalizer = null) : base(master, keyGetter, keyNormalizer) { }
            public override Boolean IsValid(Int32 key)
            {
                return key != 0;
            }
        }

        /// <summary>
        /// Maps each valid, normalized key to one item of the category. When two items share a key,
        /// TryAdd keeps the first one added; under Parallel.ForEach either item may be the one
        /// kept.
        /// </summary>
        public class OfItemsLookup<TTKey> : OfItems<T>.OfItemsLookup<TTKey>, IItemsLookup<T, TTKey>, IItemsLookup<T>
        {
            private OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> Master { get; }
            private Func<T, TTKey> KeyGetter { get; }
            private Func<TTKey, TTKey> KeyNormalizer { get; }


            public OfItemsLookup(OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> master, Func<T, TTKey> keyGetter, Func<TTKey, TTKey> keyNormalizer = null)
            {
                this.Master = master;
                this.KeyGetter = keyGetter;
                this.KeyNormalizer = keyNormalizer;
                this._All = new Cached<ConcurrentDictionary<TTKey, T>>(AllGetter);
            }

            private Cached<ConcurrentDictionary<TTKey, T>> _All { get; }
            private ConcurrentDictionary<TTKey, T> All { get => _All.Value; }
            /// <summary>
            /// Built from the category's All, so reading it also builds the category's Lookup.
            /// Items whose key fails IsValid are skipped.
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

            /// <summary>
            /// For value-type keys this test is always true, so every item is indexed unless a
            /// subclass overrides it.
            /// </summary>
            public virtual Boolean IsValid(TTKey key)
            {
                return key != null;
            }
            private TTKey NormalizeKey(TTKey key)
            {
                if (KeyNormalizer == null)
                    return key;
                return KeyNormalizer(key);
            }
            public void Invalidate()
            {
                this._All.Invalidate();
            }

            /// <summary>
            /// The key is normalized before the search, so callers pass raw values; with a
            /// lower-casing normalizer, "Red" finds the entry stored as "red".
            /// </summary>
            public virtual Boolean TryGetValue(TTKey key, out T item)
            {
                return this.All.TryGetValue(NormalizeKey(key), out item);
            }
            public void OnCreate(T item)
            {
                OnCreateOrUpdate(item);
            }
            public void OnUpdate(T item)
            {
                // The key may have changed, so the item's old entry goes first.
                if (this._All.IsValueCreated)
                    foreach (var entry in this.All.Where(e => e.Value.Id == item.Id))
                        this.All.TryRemove(entry);
                OnCreateOrUpdate(item);
            }
            private Boolean GetKey(T item, out TTKey key)
            {
                key = NormalizeKey(KeyGetter(item));
                return IsValid(key);
            }
            private void OnCreateOrUpdate(T item)
            {
                if (!this._All.IsValueCreated) return;
                if (GetKey(item, out var key))
                    this.All.TryAdd(key, item);
            }
            public void OnRefresh()
            {
                if (!this._All.IsValueCreated) return;
                this.Invalidate();
            }
            /// <summary>
            /// Removes the entry under the item's current key, only while the dictionary is built.
            /// </summary>
            public void OnDelete(T item)
            {
                if (!this._All.IsValueCreated) return;
                if (GetKey(item, out var key))
                    this.All.TryRemove(key, out _);
            }
            public void OnDelete(T[] items)
            {
                if (!this._All.IsValueCreated) return;
                foreach (var item in items)
                    if (GetKey(item, out var key))
                        this.All.TryRemove(key, out _);
            }


            public Boolean ContainsKey(TTKey key)
            {
                return All.ContainsKey(NormalizeKey(key));
            }

            /// <summary>
            /// Reading the keys builds the dictionary if needed, which also builds the category's
            /// Lookup.
            /// </summary>
            public TTKey[] Keys()
            {
                return this.All.Keys.ToArray();
            }
        }
    }

    public abstract partial class OfItemsCategoryAbstracts<TParent, T, TModel, TAbstract, TAbstractModel>
    {
        public class ByStringLookupGroup : OfItemsLookupGroup<String>
        {
            public ByStringLookupGroup(OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> master, Func<T, String> keyGetter, Func<String, String> keyNormalizer = null) : base(master, keyGetter, keyNormalizer) { }
            public override Boolean IsValid(String key)
            {
                return !key.IsEmpty();
            }
        }
        public class ByIntegerLookupGroup : OfItemsLookupGroup<Int32>
        {
            public ByIntegerLookupGroup(OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> master, Func<T, Int32> keyGetter, Func<Int32, Int32> keyNormalizer = null) : base(master, keyGetter, keyNormalizer) { }
            public override Boolean IsValid(Int32 key)
            {
                return key != 0;
            }
        }

        /// <summary>
        /// Maps each valid, normalized key to all items of the category sharing it, each group
        /// holding items by Id.
        /// </summary>
        public class OfItemsLookupGroup<TTKey> : OfItems<T>.OfItemsLookupGroup<TTKey>, IItemsLookupGroup<T, TTKey>, IItemsLookup<T>
        {
            private OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> Master { get; }
            public Func<T, TTKey> KeyGetter { get; }
            public Func<TTKey, TTKey> KeyNormalizer { get; }

            public OfItemsLookupGroup(OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> master, Func<T, TTKey> keyGetter, Func<TTKey, TTKey> keyNormalizer = null)
            {
                this.Master = master;
                this.KeyGetter = keyGetter;
                this.KeyNormalizer = keyNormalizer;
                this._All = new Cached<ConcurrentDictionary<TTKey, ConcurrentDictionary<Int32, T>>>(AllGetter);
            }

            private Cached<ConcurrentDictionary<TTKey, ConcurrentDictionary<Int32, T>>> _All { get; }
            private ConcurrentDictionary<TTKey, ConcurrentDictionary<Int32, T>> All { get => _All.Value; }
            /// <summary>
            /// Groups All by normalized key and stores each group whose key passes IsValid; the
            /// groups are filled in parallel into a concurrent dictionary.
            /// </summary>
            private ConcurrentDictionary<TTKey, ConcurrentDictionary<Int32, T>> AllGetter()
            {
                var all = new ConcurrentDictionary<TTKey, ConcurrentDictionary<Int32, T>>();
                Parallel.ForEach(Master.All.GroupBy(i => GetKey(i)), group =>
                {
                    if (IsValid(group.Key))
                    {
                        var dictionary = new ConcurrentDictionary<Int32, T>();
                        foreach (var i in group)
                            dictionary.TryAdd(i.Id, i);
                        all.TryAdd(group.Key, dictionary);
                    }
                });
                return all;
            }

            public virtual Boolean IsValid(TTKey key)
            {
                return key != null;
            }
            private TTKey NormalizeKey(TTKey key)
            {
                if (KeyNormalizer == null)
                    return key;
                return KeyNormalizer(key);
            }
            public void Invalidate()
            {
                this._All.Invalidate();
            }

            public Boolean ContainsKey(TTKey key)
            {
                return All.ContainsKey(NormalizeKey(key));
            }
            /// <summary>
            /// Returns a snapshot array of the group. A key never seen gives null and false; a
            /// group emptied by deletes stays, so its key still gives true with an empty array.
            /// </summary>
            public virtual Boolean TryGetValue(TTKey key, out T[] items)
            {
                if (!All.TryGetValue(NormalizeKey(key), out var d))
                {
                    items = null;
                    return false;
                }
                items = d.Values.ToArray();
                return true;
            }
            public void OnCreate(T item)
            {
                OnCreateOrUpdate(item);
            }
            public void OnUpdate(T item)
            {
                // The key may have changed, so the item leaves the group of its old key first.
                if (this._All.IsValueCreated)
                    foreach (var group in this.All.Values)
                        group.TryRemove(item.Id, out _);
                OnCreateOrUpdate(item);
            }
            private TTKey GetKey(T item)
            {
                return NormalizeKey(KeyGetter(item));
            }
            private Boolean GetKey(T item, out TTKey key)
            {
                key = NormalizeKey(KeyGetter(item));
                return IsValid(key);
            }
            private void OnCreateOrUpdate(T item)
            {
                if (!this._All.IsValueCreated) return;
                // Adds to the group for the item's key, creating that group if it does not exist.
                if (GetKey(item, out var key))
                    this.All.GetOrAdd(key, _ => new ConcurrentDictionary<Int32, T>()).TryAdd(item.Id, item);
            }
            public void OnRefresh()
            {
                if (!this._All.IsValueCreated) return;
                this.Invalidate();
            }
            /// <summary>
            /// Removes the item from the group under its current key; the group itself stays even
            /// if it becomes empty.
            /// </summary>
            public void OnDelete(T item)
            {
                if (!this._All.IsValueCreated) return;
                if (GetKey(item, out var key))
                    if (this.All.TryGetValue(key, out var d))
                        d.TryRemove(item.Id, out _);
            }
            /// <summary>
            /// Groups the items by key so each group dictionary is looked up once; items whose key
            /// is invalid or has no group are skipped.
            /// </summary>
            public void OnDelete(T[] items)
            {
                if (!this._All.IsValueCreated) return;
                foreach (var group in items.GroupBy(i => GetKey(i)).Where(g => IsValid(g.Key)).ToArray())
                    if (All.TryGetValue(group.Key, out var dictionary))
                        foreach (var item in group.ToArray())
                            dictionary.TryRemove(item.Id, out _);
            }

            /// <summary>
            /// Gives the live group dictionary, not a copy, so later changes in the category show
            /// through it.
            /// </summary>
            public Boolean TryGetDictionary(TTKey key, out ConcurrentDictionary<Int32, T> d)
            {
                return All.TryGetValue(NormalizeKey(key), out d);
            }

            public TTKey[] Keys()
            {
                return this.All.Keys.ToArray();
            }
            /// <summary>
            /// Returns 0 for a key with no group, and also for a group emptied by deletes.
            /// </summary>
            public Int32 Count(TTKey key)
            {
                if (!All.TryGetValue(NormalizeKey(key), out var d))
                    return 0;
                return d.Count;
            }
        }
    }

    public abstract partial class OfItemsCategoryAbstracts<TParent, T, TModel, TAbstract, TAbstractModel>
    {
        /// <summary>
        /// Registry of the keyed lookups and lookup groups made for one category. The category
        /// forwards item changes here, and each call is passed on to every lookup, which ignores it
        /// until it has been built.
        /// </summary>
        public class OfItemsLookups
        {
            private OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> Master { get; }

            public OfItemsLookups(OfItemsCategoryAbstracts< TParent, T, TModel, TAbstract, TAbstractModel> master)
            {
                this.Master = master;
            }

            private ConcurrentBag<IItemsLookup<T>> All { get; } = new ConcurrentBag<IItemsLookup<T>>();
            private ConcurrentBag<Cached> CachedLookups { get; } = new ConcurrentBag<Cached>();
            /// <summary>
            /// The overload is chosen by the key getter's return type: a string key gets
            /// ByStringLookup, which skips empty keys; Int32 gets ByIntegerLookup, which skips 0;
            /// any other type uses the base null check.
            /// </summary>
            public OfItemsLookup<String> Create(Func<T, String> keyGetter, Func<String, String> keyNormalizer = null)
            {
                var lookup = new ByStringLookup(Master, keyGetter, keyNormalizer);
                this.All.Add(lookup);
                return lookup;
            }
            public OfItemsLookup<Int32> Create(Func<T, Int32> keyGetter, Func<Int32, Int32> keyNormalizer = null)
            {
                var lookup = new ByIntegerLookup(Master, keyGetter, keyNormalizer);
                this.All.Add(lookup);
                return lookup;
            }
            public OfItemsLookup<TTKey> Create<TTKey>(Func<T, TTKey> keyGetter, Func<TTKey, TTKey> keyNormalizer = null)
            {
                var lookup = new OfItemsLookup<TTKey>(Master, keyGetter, keyNormalizer);
                this.All.Add(lookup);
                return lookup;
            }

            public OfItemsLookupGroup<String> CreateGroup(Func<T, String> keyGetter, Func<String, String> keyNormalizer = null)
            {
                var lookup = new ByStringLookupGroup(Master, keyGetter, keyNormalizer);
                this.All.Add(lookup);
                return lookup;
            }
            public OfItemsLookupGroup<Int32> CreateGroup(Func<T, Int32> keyGetter, Func<Int32, Int32> keyNormalizer = null)
            {
                var lookup = new ByIntegerLookupGroup(Master, keyGetter, keyNormalizer);
                this.All.Add(lookup);
                return lookup;
            }
            public OfItemsLookupGroup<TTKey> CreateGroup<TTKey>(Func<T, TTKey> keyGetter, Func<TTKey, TTKey> keyNormalizer = null)
            {
                var lookup = new OfItemsLookupGroup<TTKey>(Master, keyGetter, keyNormalizer);
                this.All.Add(lookup);
                return lookup;
            }

            /// <summary>
            /// The registry bag is copied with ToArray, so lookups created during the loop do not
            /// disturb it. Adding an item also resets every cached lookup.
            /// </summary>
            public void OnCreate(T item)
            {
                foreach (var lookup in All.ToArray())
                    lookup.OnCreate(item);
                ClearCachedLookups();
            }

            /// <summary>
            /// Unlike create and delete, an update leaves the cached lookups from AddCachedLookup
            /// as they are.
            /// </summary>
            public void OnUpdate(T item)
            {
                foreach (var lookup in All.ToArray())
                    lookup.OnUpdate(item);
            }

            public void OnDelete(T item)
            {
                foreach (var lookup in All.ToArray())
                    lookup.OnDelete(item);
                ClearCachedLookups();
            }
            /// <summary>
            /// A batch of 10 or more items resets every lookup instead of removing entries one by
            /// one; 9 or fewer are removed individually.
            /// </summary>
            public void OnDelete(T[] items)
            {
                if (items.Length > 9)
                {
                    Invalidate();
                    return;
                }
                foreach (var lookup in All.ToArray())
                    lookup.OnDelete(items);
                ClearCachedLookups();
            }

            public void OnRefresh()
            {
                Invalidate();
            }
            public void Invalidate()
            {
                foreach (var lookup in All.ToArray())
                    lookup.Invalidate();
                ClearCachedLookups();
            }

            public void ClearCachedLookups()
            {
                foreach (var cached in CachedLookups.ToArray())
                    cached.Invalidate();
            }
            /// <summary>
            /// Works like the category's AddCacheable, but the registered cache is reset on create,
            /// delete and Invalidate here, not on update.
            /// </summary>
            public Cached<TLookup> AddCachedLookup<TLookup>(Func<TLookup> getter)
            {
                var cached = new Cached<TLookup>(getter);
                CachedLookups.Add(cached);
                return cached;
            }
        }
    }
}

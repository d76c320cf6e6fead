using Selmelio.Core;
using System.Collections.Concurrent;

namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The items of one table, read once into All and kept there: creates, updates and deletes
    /// made through the collection keep All, the lookups and the subscribers current.
    /// </summary>
    public abstract partial class OfItems<T> where T : OfItem
    {
        protected OfItems(Database database, string table)
        {
            _Database = database;
            TableName = table;
            _Table = new Lazy<DatabaseTable>(() => _Database.Tables.GetOrCreate(TableName), true);
            _All = new Cached<ConcurrentDictionary<int, T>>(AllGetter);
            Lookups = new OfItemsLookups(this);
        }

        private Database _Database { get; }

        public Database Database => _Database;

        public string TableName { get; }

        private Lazy<DatabaseTable> _Table { get; }

        /// <summary>
        /// Created when the database lacks it; null when it cannot be.
        /// </summary>
        public DatabaseTable Table => _Table.Value;

        private Cached<ConcurrentDictionary<int, T>> _All { get; }

        /// <summary>
        /// Every item by id, read on first use.
        /// </summary>
        public ConcurrentDictionary<int, T> All => _All.Value;

        public bool IsValueCreated => _All.IsValueCreated;

        public OfItemsLookups Lookups { get; }

        public abstract T CreateInstance(Record data);

        /// <summary>
        /// Rows for which CreateInstance gives null are left out.
        /// </summary>
        public virtual ConcurrentDictionary<int, T> AllGetter()
        {
            var all = new ConcurrentDictionary<int, T>();
            if (Table == null) return all;
            foreach (var record in Table.Records.Fetch())
            {
                var item = CreateInstance(record);
                if (item != null) all.TryAdd(item.Id, item);
            }
            return all;
        }

        /// <summary>
        /// An id missing from All is read from the table and added.
        /// </summary>
        public virtual bool Get(int id, out T item)
        {
            if (All.TryGetValue(id, out item)) return true;
            if (id > 0 && Table != null && Table.Records.Get(id, out var record))
            {
                item = CreateInstance(record);
                if (item != null)
                {
                    Add(item);
                    return true;
                }
            }
            item = null;
            return false;
        }

        public bool Exists(int id)
        {
            return Get(id, out _);
        }

        public virtual T Create(Dictionary<string, string> values)
        {
            return Create(values, false);
        }

        /// <summary>
        /// Inserts a row, adding the columns the table lacks. With allowIdInsert an id among the
        /// values is kept. Null, with the reason logged, when the insert fails.
        /// </summary>
        public virtual T Create(Dictionary<string, string> values, bool allowIdInsert)
        {
            if (Table == null)
            {
                Log($"[{TableName}] could not create an item because the table cannot be opened");
                return null;
            }
            if (!Table.Insert(values, allowIdInsert, out var record, out var errorMessage))
            {
                Log($"[{TableName}] could not create an item because {errorMessage}");
                return null;
            }
            var item = CreateInstance(record);
            if (item == null) return null;
            Add(item);
            Lookups.OnCreate(item);
            NotifyOfCreate(item);
            return item;
        }

        public virtual bool Delete(T item, out string errorMessage)
        {
            if (item == null)
            {
                errorMessage = "item is null";
                return false;
            }
            if (Table == null)
            {
                errorMessage = $"[{TableName}] cannot be opened";
                return false;
            }
            if (!Table.Records.Delete(item.Id, true, out errorMessage)) return false;
            OnDeleteAfter(item.Id);
            return true;
        }

        public virtual bool Delete(T[] items, out string errorMessage)
        {
            if (items.Length == 0)
            {
                errorMessage = null;
                return true;
            }
            if (Table == null)
            {
                errorMessage = $"[{TableName}] cannot be opened";
                return false;
            }
            if (!Table.Records.Delete(items.Select(i => i.Id).ToArray(), out errorMessage)) return false;
            if (IsValueCreated)
            {
                foreach (var item in items) All.TryRemove(item.Id, out _);
            }
            Lookups.OnDelete(items);
            return true;
        }

        /// <summary>
        /// Takes a deleted id out of All and the lookups, and tells the subscribers.
        /// </summary>
        protected void OnDeleteAfter(int id)
        {
            if (IsValueCreated && All.TryRemove(id, out var item))
            {
                Lookups.OnDelete(item);
                return;
            }
            NotifyOfDelete(new[] { id });
        }

        /// <summary>
        /// The row of the item was written elsewhere: the lookups and subscribers hear of it.
        /// Nothing happens while All is not read yet.
        /// </summary>
        public void OnUpdate(int id)
        {
            if (IsValueCreated && All.TryGetValue(id, out var item)) OnUpdate(item);
        }

        public void OnUpdate(T item)
        {
            Lookups.OnUpdate(item);
        }

        /// <summary>
        /// The item becomes the one All holds for its id. (Reading All for the first time here may
        /// already bring in another instance of the same row, as for an item just created.)
        /// </summary>
        public void Add(T item)
        {
            if (item == null) return;
            All[item.Id] = item;
        }

        /// <summary>
        /// Reads the items again. An item already held stays the same instance: it takes the
        /// values read now and is told through OnRefresh; items gone from the table leave All and
        /// new ones join it. The lookups are read again and the subscribers told.
        /// </summary>
        public virtual void Refresh()
        {
            if (IsValueCreated)
            {
                var fresh = AllGetter();
                var all = All;
                foreach (var id in all.Keys.Where(id => !fresh.ContainsKey(id)).ToArray())
                {
                    all.TryRemove(id, out _);
                }
                foreach (var item in fresh.Values)
                {
                    if (all.TryGetValue(item.Id, out var held))
                    {
                        if (!ReferenceEquals(held.Data, item.Data)) held.Data.Merge(item.Data.Data);
                        held.OnRefresh();
                    }
                    else
                    {
                        all.TryAdd(item.Id, item);
                    }
                }
            }
            Lookups.OnRefresh();
        }

        #region Subscribers

        private List<OfItemOnCrud<T>> Subscribers { get; } = new List<OfItemOnCrud<T>>();

        public void Subscribe(OfItemOnCrud<T> callback)
        {
            lock (Subscribers) Subscribers.Add(callback);
        }

        /// <summary>
        /// The action runs on every create, delete and refresh.
        /// </summary>
        public void Subscribe(Action action)
        {
            Subscribe(new OfItemOnCrud<T>(i => action(), i => { }, ids => action(), i => { }, action));
        }

        private OfItemOnCrud<T>[] GetSubscribers()
        {
            lock (Subscribers) return Subscribers.ToArray();
        }

        public void NotifyOfCreate(T item)
        {
            foreach (var subscriber in GetSubscribers()) subscriber.OnCreate?.Invoke(item);
        }

        internal void NotifyOfUpdate(T item)
        {
            foreach (var subscriber in GetSubscribers()) subscriber.OnUpdate?.Invoke(item);
        }

        internal void NotifyOfDelete(int[] ids)
        {
            foreach (var subscriber in GetSubscribers()) subscriber.OnDelete?.Invoke(ids);
        }

        /// <summary>
        /// For a change of an item's place in a list.
        /// </summary>
        public void NotifyOfListOrderUpdate(T item)
        {
            foreach (var subscriber in GetSubscribers()) subscriber.OnListOrderUpdated?.Invoke(item);
        }

        internal void NotifyOfRefresh()
        {
            foreach (var subscriber in GetSubscribers()) subscriber.OnRefresh?.Invoke();
        }

        #endregion

        /// <summary>
        /// A random token that no item holds in the field.
        /// </summary>
        public string GenerateNewToken(string field)
        {
            return GenerateNewToken(field, TokenLength);
        }

        public string GenerateNewToken(string field, int length)
        {
            while (true)
            {
                var token = StringExtensions.RandomString(length);
                if (!All.Values.Any(i => i.Data.Get(field) == token)) return token;
            }
        }

        private const int TokenLength = 32;

        /// <summary>
        /// Places the item just after the other one (at the front when before is null or not in
        /// the list), as SetListOrder does, and numbers the list orders of all items again from 0.
        /// </summary>
        public bool SortHandler(T item, T before)
        {
            lock (SortLocker)
            {
                var ordered = All.Values.Where(i => i.Id != item.Id).OrderBy(i => i.ListOrder).ToList();
                var index = before == null ? -1 : ordered.FindIndex(i => i.Id == before.Id);
                ordered.Insert(index + 1, item);
                for (int i = 0; i < ordered.Count; i++)
                {
                    if (ordered[i].ListOrder == i) continue;
                    ordered[i].ListOrders.Update(OfItem.ListOrderKey, i);
                    NotifyOfListOrderUpdate(ordered[i]);
                }
                return true;
            }
        }

        private object SortLocker { get; } = new object();

        private void Log(string message)
        {
            (Table?.Database ?? _Database).Log(message);
        }
    } // OfItems
} // Selmelio.Database.Collections

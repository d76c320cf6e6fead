/*
 * Keeps an in-memory dictionary of datastore items keyed by record id, filled from the datastore's
 * table through AllGetter and kept in step by table callbacks and by this class's own create and
 * delete methods. TableGetter subscribes OnTableCallback when it builds the table, so inserts add
 * items, deletes remove them and a page-complete callback invalidates the dictionary so a later
 * read reloads it. A full load is timed and logged every 15 seconds while it runs. Its duration
 * and item count are written back to the datastore as LoadTime and LoadCount. Inserts go through
 * the ADO table, while loads and deletes use the other table handle.
 */
using Selmelio.Core;
using Selmelio.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;

namespace Selmelio.Sitepages.CMS
{
    public class DatastoreItemsWithCaching : DatastoreItems
    {
        /// <summary>
        /// Datastore data key for the item count of the last full load; unlike LoadTimeKey it has
        /// no domain suffix, so every environment reads and writes the same value.
        /// </summary>
        private const string LoadCountKey = "custom_loadcount";

        private Lazy<ConsoleLogger> _Logger;

        /// <summary>
        /// Each cache is given a getter method rather than a value, so the database is reached
        /// through TableGetter, AdoTableGetter and AllGetter, not in this constructor.
        /// </summary>
        internal DatastoreItemsWithCaching(Datastore datastore) : base(datastore)
        {
            _Table = new Cached<DatabaseTable>(new Func<DatabaseTable>(TableGetter));
            _AdoTable = new Cached<Selmelio.Database.Ado.DatabaseTable>(new Func<Selmelio.Database.Ado.DatabaseTable>(AdoTableGetter));
            _Logger = ApplicationExtensions.GetConsoleLogger(WEBSITE, this);
            _All = new AllCache(new Func<ConcurrentDictionary<int, DatastoreItem>>(AllGetter));
        }


        private Cached<DatabaseTable> _Table { get; }

        public DatabaseTable Table => _Table.Value;

        /// <summary>
        /// GetOrCreate is looked up by the datastore's table name; a null table gets no
        /// subscription, and Get, Create and Delete each treat Table == null as a special case.
        /// </summary>
        private DatabaseTable TableGetter()
        {
            var table = Datastore.Database.Tables.GetOrCreate(Datastore.Table);
            table?.Subscribe(new Action<DatabaseTableRecordCallback>(OnTableCallback));

            return table;
        }

        private Cached<Selmelio.Database.Ado.DatabaseTable> _AdoTable { get; }


        public Selmelio.Database.Ado.DatabaseTable AdoTable => _AdoTable.Value;

        /// <summary>
        /// Used only by Create, which inserts through this handle while deletes and full loads go
        /// through Table.
        /// </summary>
        private Selmelio.Database.Ado.DatabaseTable AdoTableGetter()
        {
            return Datastore.Database.AdoDatabase.Tables.GetOrCreate(Datastore.Table);
        }


        /// <summary>
        /// Values come straight from the ConcurrentDictionary, so they are in no set order;
        /// FirstOrCreate sorts by id itself.
        /// </summary>
        public override IEnumerable<DatastoreItem> All()
        {
            return _All.Value.Values;
        }

        /// <summary>
        /// Factory used both by the full load and by Add; a subclass can override it to return its
        /// own DatastoreItem type.
        /// </summary>
        public virtual DatastoreItem CreateInstance(Record record)
        {
            return new DatastoreItem(Datastore, record.Id, record);
        }


        private AllCache _All { get; }

        /// <summary>
        /// Only marks the dictionary stale; the reload happens through AllGetter on the next read
        /// of _All.Value.
        /// </summary>
        public override void Refresh()
        {
            _All.Invalidate();
        }

        public void OnRefresh()
        {
            _All.Invalidate();
        }

        internal class AllCache : RefreshableDictionaryCache<int, DatastoreItem>
        {
            public AllCache(Func<ConcurrentDictionary<int, DatastoreItem>> getter) : base(getter)
            {
            }

            /// <summary>
            /// Folds the fresh item's data into the existing instance instead of swapping it, so
            /// references to the stale object see the new values; when this runs is decided by
            /// RefreshableDictionaryCache.
            /// </summary>
            public override void Merge(DatastoreItem staleItem, DatastoreItem freshItem)
            {
                staleItem.Data.Merge(freshItem.Data.Data);
            }
        }

        /// <summary>
        /// Virtual hook for the full load; the default reads every record from the database.
        /// </summary>
        internal virtual ConcurrentDictionary<int, DatastoreItem> AllGetter()
        {
            return AllGetterFromDatabase();
        }

        /// <summary>
        /// The key is suffixed per domain, e.g. a slug of "shop-example" gives
        /// "custom_loadtime_shop_example", so each environment keeps its own load time.
        /// </summary>
        private string LoadTimeKey => "custom_loadtime_" + WEBSITE.ENVIRONMENT.Domain.ToSlug().DoReplace("-", "_");
        /// <summary>
        /// Stored as a string through Datastore.Update and read back as an int; each set is a
        /// datastore write, which is why callers compare before assigning.
        /// </summary>
        internal override int LoadTime
        {
            get => Datastore.Data.Get<int>(LoadTimeKey);
            set => Datastore.Update(LoadTimeKey, value.ToString());
        }

        internal override int LoadCount
        {
            get => Datastore.Data.Get<int>(LoadCountKey);
            set => Datastore.Update(LoadCountKey, value.ToString());
        }

        internal ConcurrentDictionary<int, DatastoreItem> AllGetterFromDatabase()
        {
            // The name check comes first so an empty table name returns before Table is evaluated;
            // in both cases LoadTime and LoadCount are left unchanged.
            if (Datastore.Table.IsEmpty() || Table == null)
            {
                return new ConcurrentDictionary<int, DatastoreItem>();
            }

            // LoadTime here is the previous run's seconds, so the start is only logged for
            // datastores that were slow last time.
            if (LoadTime > 7)
            {
                Logger.Important($"[{Datastore.Spid}] Starting: It took {LoadTime} secs last time...");
                if (IsDebugModeEnabled)
                {
                    Logger.Important($"*** Loading {Datastore.Spid}: " + $"StackTrace=" + new StackTrace().ToString());
                }
            }


            var stopWatch = Stopwatch.StartNew();
            // With AutoReset and a 15000 ms interval the progress message repeats every 15 seconds
            // until the timer is disabled and disposed at the end of the using block.
            using (var time = new System.Timers.Timer())
            {
                time.AutoReset = true;
                time.Enabled = true;
                time.Interval = 15000;
                time.Elapsed += (o, e) => { Logger.Important($"[{Datastore.Spid}] Loading: {stopWatch.Elapsed.ToFriendlyDetailed()} so far ..."); };

                // The load runs on the calling thread; the timer's Elapsed handler runs on a
                // thread-pool thread and only reads the stopwatch.
                var result = AllGetterFromDatabaseSingleThreaded();

                time.Enabled = false;
                stopWatch.Stop();
                // Integer division truncates, e.g. 7999 ms gives 7 secs, which does not count as
                // slow in the checks below.
                var secs = stopWatch.ElapsedMilliseconds / 1000;
                // Both this run and the previous one must exceed 7 seconds before the finish is
                // logged.
                if (secs > 7 && LoadTime > 7)
                {
                    Logger.Important($"[{Datastore.Spid}] Finished: {secs} secs to load {result.Count}.");
                }

                // Written only when the value changed, so a steady load time does not cause a
                // datastore update on every load.
                if (LoadTime != secs.ToInteger())
                {
                    LoadTime = secs.ToInteger();
                }

                if (result.Count != LoadCount)
                {
                    LoadCount = result.Count;
                }

                return result;
            }
        }

        /// <summary>
        /// Builds a new dictionary from every fetched record; TryAdd keeps the first item when an
        /// id repeats.
        /// </summary>
        private ConcurrentDictionary<int, DatastoreItem> AllGetterFromDatabaseSingleThreaded()
        {
            ConcurrentDictionary<int, DatastoreItem> result = new ConcurrentDictionary<int, DatastoreItem>();

            foreach (var record in Table.Records.Fetch())
            {
                var datastoreItem = CreateInstance(record);
                result.TryAdd(record.Id, datastoreItem);
            }

            if (result.Count != LoadCount)
            {
                LoadCount = result.Count;
            }

            return result;
        }

        public override bool Get(int id, out DatastoreItem datastoreItem)
        {
            // A negative id or a missing table yields a DatastoreItemLabel and true, e.g. Get(-1,
            // out x) never reaches the dictionary.
            if (id < 0 || Table == null)
            {
                datastoreItem = new DatastoreItemLabel(Datastore, id);
                return true;
            }

            // The first read of _All.Value triggers the full load.
            return _All.Value.TryGetValue(id, out datastoreItem);
        }

        public override DatastoreItem FirstOrCreate()
        {
            // Sorting by id makes the lowest id the "first" item, since the dictionary's own order
            // is unspecified.
            var first = _All.Value.Values.OrderBy(i=> i.Id).FirstOrDefault();
            if (first != null)
            {
                return first;
            }

            // An empty store gets one item with an empty name and no id insert; on failure the
            // error is logged and null is returned.
            if (!Create(new Dictionary<string, string>
                    {
                        { "name", string.Empty }
                    },
                    false,
                    out var item,
                    out var error))
            {
                Logger.Important("Error in FirstOrCreate because " + error);
                return null;
            }

            return item;
        }

        public bool Create(int parentId, Dictionary<string, string> values, bool allowIdInsert, out DatastoreItem datastoreItem, out string errorMessage)
        {
            // The parent and active fields are filled only when the datastore names them and the
            // caller did not supply them; the caller's dictionary is changed in place.
            if (!Datastore.ParentField.IsEmpty()  && !values.ContainsKey(Datastore.ParentField))
            {
                values[Datastore.ParentField] = parentId.ToString();
            }

            if (!IsAutoInsertActiveDisabled && !Datastore.ActiveField.IsEmpty() && !values.ContainsKey(Datastore.ActiveField))
            {
                values[Datastore.ActiveField] = "1";
            }

            return Create(values, allowIdInsert, out datastoreItem, out errorMessage);
        }

        /// <summary>
        /// Mutates u: the "id" key is dropped unless allowIdInsert, "active" is set to "1" unless
        /// auto insert is disabled, and an otherwise empty dictionary gets an empty "name". For
        /// example, {} with auto insert disabled becomes {"name": ""}.
        /// </summary>
        public override bool Create(Dictionary<string, string> u, bool allowIdInsert, out DatastoreItem datastoreItem, out string errorMessage)
        {
            if (!allowIdInsert)
            {
                if (u.ContainsKey("id"))
                {
                    u.Remove("id");
                }
            }

            if (!IsAutoInsertActiveDisabled)
            {
                if (!u.ContainsKey("active"))
                {
                    u["active"] = "1";
                }
            }

            if (!u.Keys.Any())
            {
                u["name"] = string.Empty;
            }

            // The null check reads Table, not AdoTable, so it also builds Table and subscribes its
            // callback.
            if (Table == null)
            {
                errorMessage = "Could not create item because Table == null, table=" + Datastore.Table + ", spid=" + Datastore.Spid;
                datastoreItem = null;
                return false;
            }

            if (!AdoTable.Insert(u, out var record, out errorMessage))
            {
                errorMessage = "Error while trying to create datastoreItem because database insert failed because " + errorMessage;
                datastoreItem = null;
                return false;
            }
 
            errorMessage = null;
            // Add returns the cached item for the new id if one is already present, otherwise it
            // creates and stores one; reading _All.Value there can trigger a full load.
            datastoreItem = Add(record);
            return true;
        }

        /// <summary>
        /// Creates an item with only an empty name and no id insert, through the same path as the
        /// dictionary overload.
        /// </summary>
        public bool Create(TableInsertOptions insertOptions, out DatastoreItem datastoreItem, out string errorMessage)
        {
            return Create(new Dictionary<string, string>
            {
                {"name", string.Empty}
            }, false, out datastoreItem, out errorMessage);
        }

        public override bool Delete(int id, out string errorMessage)
        {
            // Checked so that a delete does not force a full load just to remove one entry.
            if (_All.IsValueCreated)
            {
                _All.Value.TryRemove(id, out var _);
            }

            // With no table, the delete reports success after only touching the cache.
            if (Table == null)
            {
                errorMessage = null;
                return true;
            }

            if (!Table.Records.Delete(id, false, out errorMessage))
            {
                return false;
            }

            // Removes the id from the dictionary again through the same path the Deleted callback
            // uses; a second removal has no effect.
            TriggerDeletedItemCallback(id);
            return true;
        }

        public override bool Delete(int[] ids, out string errorMessage)
        {
            // An empty list or a missing table returns success before the cache or database is
            // touched.
            if (!ids.Any())
            {
                errorMessage = null;
                return true;
            }

            if (Table == null)
            {
                errorMessage = null;
                return true;
            }

            // Cache entries are removed before the database delete, so if that delete fails the
            // ids stay out of the cache until the next reload.
            if (_All.IsValueCreated)
            {
                foreach (var id in ids)
                {
                    _All.Value.TryRemove(id, out var _);
                }
            }

            if (!Table.Records.Delete(ids, out errorMessage))
            {
                return false;
            }

            return true;
        }

        public ConsoleLogger Logger => _Logger.Value;

        protected override void OnTableCallback(DatabaseTableRecordCallback callback)
        {
            // Callback types other than the three handled here are ignored.
            switch (callback.Type)
            {
                default:
                    break;

                case DatabaseTableRecordCallbackTypes.Inserted:
                    {
                        Add(callback.Record);
                        break;
                    }

                case DatabaseTableRecordCallbackTypes.Deleted:
                    {
                        TriggerDeletedItemCallback(callback.Id);
                        break;
                    }

                // A page-complete callback invalidates the whole dictionary rather than patching
                // it.
                case DatabaseTableRecordCallbackTypes.PageComplete:
                    {
                        OnRefresh();
                        break;
                    }
            }
        }

        /// <summary>
        /// Unlike Delete, this does not check IsValueCreated, so reading Value here may build the
        /// dictionary first.
        /// </summary>
        private void TriggerDeletedItemCallback(int id)
        {
            _All.Value.TryRemove(id, out var _);
        }

        /// <summary>
        /// An item already cached for the id is returned untouched, so a repeated insert for the
        /// same record does not replace cached data.
        /// </summary>
        public DatastoreItem Add(Record record)
        {
            if (!_All.Value.TryGetValue(record.Id, out var datastoreItem))
            {
                datastoreItem = CreateInstance(record);
                _All.Value.TryAdd(record.Id, datastoreItem);
            }
            return datastoreItem;
        }
    }
}

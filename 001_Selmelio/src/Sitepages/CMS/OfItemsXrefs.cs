/*
 * Holds cross-reference rows pairing two item types, stored in a table found through the website's
 * datastores by spid. Instances are built from every datastore item through the subclass's
 * CreateInstance, and record-based creation goes through that same method. Cleanup work runs on
 * the website's action queue. One pass removes rows whose pair of keys repeats, and CleanUpOn
 * removes rows that point at ids missing from a given master collection. The datastore and logger
 * are created lazily on first use.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS 
{
    [JsonObject(ItemIsReference = true, ItemReferenceLoopHandling = ReferenceLoopHandling.Ignore, MemberSerialization = MemberSerialization.OptIn)]
    public abstract class OfItemsXrefs<T1, T2, TItem> : Database.Collections.OfItemsXrefs<T1, T2, TItem> where T1: Database.Collections.OfItem where T2 : Database.Collections.OfItem where TItem : Database.Collections.OfItemXref<T1, T2>
    {
        public abstract TItem CreateInstance(DatastoreItem datastoreItem);
        /// <summary>
        /// Static because it runs before the base constructor, which needs the table name.
        /// </summary>
        private static string GetTablename(WebsiteDatabase db, string spid)
        {
            return db.WEBSITE.Datastores.GetOrCreate(db, spid).Table;
        }
        public OfItemsXrefs(WebsiteDatabase db, string spid, string item1Key, string item2Key) : base(db.Database, GetTablename(db, spid), item1Key, item2Key)
        {
            WebsiteDatabase = db;
            WEBSITE = db.WEBSITE;
            Spid = spid;
            _Datastore = ApplicationExtensions.GetLazy<Datastore>(DatastoreGetter);
            _Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => WEBSITE.SERVICE.GetLogger(this));
        }

        public OfItemsXrefs(iWebsite website, string spid, string item1Key, string item2Key) : this(website.Databases.Primary, spid, item1Key, item2Key)
        {
        }

        private WebsiteDatabase WebsiteDatabase { get; }
        public iWebsite WEBSITE { get; }
        public string Spid { get; }
        private Lazy<Datastore> _Datastore { get; }
        public Datastore Datastore => _Datastore.Value;
        private Datastore DatastoreGetter()
        {
            var datastore = WEBSITE.Datastores.GetOrCreate(WebsiteDatabase, Spid);
            // Set once, when the datastore is first fetched, so every later use of Datastore sees
            // it.
            datastore.Items.IsAutoInsertDateAddedDisabled = true;
            return datastore;
        }

        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;

        private object Item1CleanUpLocker = new object();
        private object Item2CleanUpLocker = new object();
        public override ConcurrentDictionary<int, TItem> AllGetter()
        {
            ConcurrentDictionary<int, TItem> dict = new();
            Datastore.Items.All().Process((item) =>
            {
                var instance = CreateInstance(item);
                if (instance != null)
                {
                    // Null instances are skipped, and TryAdd keeps the first instance if an id
                    // repeats.
                    dict.TryAdd(item.Id, instance);
                }
            });
            return dict;
        }

        public sealed override TItem CreateInstance(Database.Record data)
        {
            // The record's "id" column becomes the item id, so the record must carry one.
            return CreateInstance(new DatastoreItem(Datastore, data.Get<int>("id"), data));
        }

        private void CleanUp()
        {
            WEBSITE.ActionQueue.Add(CleanUpTask);
        }

        public bool AllowCleanups { get; set; } = false;
        private bool IsItem1sCleanedUp { get; set; }
        private bool IsItem2sCleanedUp { get; set; }

        public void CleanUpOn(iOfItems<T1> master)
        {
            // Cleanups are opt-in; with the default false, this method does nothing.
            if (!AllowCleanups)
            {
                return;
            }
            lock (Item1CleanUpLocker)
            {
                if (IsItem1sCleanedUp)
                {
                    return;
                }
                // The flag is set under the lock before the work is queued. Only the first call
                // per instance queues work, even if that work later fails.
                IsItem1sCleanedUp = true;
            }
            WEBSITE.ActionQueue.Add(() =>
            {
                // Distinct Item1Key values across all rows. For example, rows with keys 4, 4 and 9
                // yield ids 4 and 9, and if the master lacks 9, every row with 9 is deleted.
                var xrefItem1Ids = All.Values.GroupBy(x => x.Data.Get<int>(Item1Key)).Select(x => x.Key).ToArray();
                ConcurrentBag<int> idsToDelete = new ConcurrentBag<int>();
                xrefItem1Ids.Process((id) =>
                {
                    if (!master.All.ContainsKey(id))
                    {
                        idsToDelete.Add(id);
                    }
                });
                if (!idsToDelete.Any()) return Task.CompletedTask; // nothing to delete
                Logger.Important($"There are {idsToDelete.Count} records that can be deleted, such as {Item1Key}={idsToDelete.FirstOrDefault()}.");
                foreach (var id in idsToDelete)
                {
                    WEBSITE.DATABASE.Execute($"delete from {Datastore.Table} where {Item1Key} = '{id}'", out string error);
                }
                return Task.CompletedTask;
            });
        }
        public void CleanUpOn(iOfItems<T2> master)
        {
            if (!AllowCleanups)
            {
                return;
            }
            lock (Item2CleanUpLocker)
            {
                if (IsItem2sCleanedUp)
                {
                    return;
                }
                // Same once-only guard as the Item1 side, kept separately so each side can run
                // once.
                IsItem2sCleanedUp = true;
            }
            WEBSITE.ActionQueue.Add(() =>
            {
                // Same scan as the Item1 side, keyed by Item2Key and checked against the second
                // master.
                var xrefItem2Ids = All.Values.GroupBy(x => x.Data.Get<int>(Item2Key)).Select(x => x.Key).ToArray();
                ConcurrentBag<int> idsToDelete = new ConcurrentBag<int>();
                xrefItem2Ids.Process((id) =>
                {
                    if (!master.All.ContainsKey(id))
                    {
                        idsToDelete.Add(id);
                    }
                });
                if (!idsToDelete.Any()) return Task.CompletedTask; // nothing to delete
                Logger.Important($"There are {idsToDelete.Count} records that can be deleted, such as {Item2Key}={idsToDelete.FirstOrDefault()}.");
                foreach (var id in idsToDelete)
                {
                    WEBSITE.DATABASE.Execute($"delete from {Datastore.Table} where {Item2Key} = '{id}'", out string error);
                }
                return Task.CompletedTask;
            });
        }

        private Task CleanUpTask()
        {
            List<string> xrefKeys = new();
            List<int> xrefIdsToDelete = new();
            var table = WEBSITE.DATABASE.Tables.GetOrCreate(Datastore.Table);
            var rows = table.Select();
            foreach (var row in rows)
            {
                // Pair key such as "5:7". The first row seen for a pair is kept, and every later
                // row with the same pair is marked by its id.
                var key = $"{row.Get<int>(Item1Key)}:{row.Get<int>(Item2Key)}";

                if (!xrefKeys.Contains(key))
                {
                    xrefKeys.Add(key);
                    continue;
                }
                // For example, rows id 1 (5:7), id 2 (5:7) and id 3 (5:8) mark only id 2.
                xrefIdsToDelete.Add(row.Get<int>("id"));
            }
            foreach (var id in xrefIdsToDelete)
            {
                table.Delete(id);
            }
            // The cached collection is refreshed only when rows were actually removed.
            if (xrefIdsToDelete.Count > 0)
            {
                Refresh();
            }
            return Task.CompletedTask;
        }
    }
}

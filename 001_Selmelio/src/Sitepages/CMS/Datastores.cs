/*
 * Keeps the website's datastore definitions as records in the calspids table of the primary
 * database and hands them out as Datastore objects by record id or by spid. Two caches sit over
 * the table: All maps record id to instance and is filled from the table, and LookUp maps a
 * lowered, trimmed spid to instance and is built from All on first use. Creating a datastore
 * inserts a record, wraps it through DatastoreTypes and registers the result in both caches. The
 * GetOrCreate methods check LookUp, take a lock and check again before creating. The constructor
 * removes rows with duplicate names before it ensures the "spids" and "system-users" datastores
 * exist.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

namespace Selmelio.Sitepages.CMS
{
    public class Datastores
    {
        public const string Spid = "spids";
        public const string DatastoreTable = "calspids";
        private Database.Database Database { get; }

        public Datastores(iWebsite website)
        {
            Database = website.Databases.Primary.Database;

            _All = new Cached<ConcurrentDictionary<int, Datastore>>(AllGetter);
            _Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => website.SERVICE.GetLogger(this));
            _Types = ApplicationExtensions.GetLazy<DatastoreTypes>(() =>
            {
                return new DatastoreTypes(website);
            });
            _LookUp = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, Datastore>>(LookUpGetter);

            // Ensures the table and its "name" column exist before DeDupe and the first record
            // fetch read them; the returned column and error are discarded.
            Database.Tables.GetOrCreate(DatastoreTable).Columns.GetOrCreate("name", out var col, out var er);


            // DeDupe must run before MainDatastoreGetter, because that call is the first to touch
            // LookUp and so All, which load every row; deleting duplicates first keeps them out of
            // both caches.
            DeDupe();
            Datastore = MainDatastoreGetter();
        }

        /// <summary>
        /// GetOrCreate(string) holds GetOrCreateLocker while calling GetOrCreateLabel and
        /// CreateLabelChild, which take their own locks, so those locks nest inside it;
        /// CreateOrUpdate uses a separate lock and does not exclude GetOrCreate.
        /// </summary>
        private object GetOrCreateLocker = new object();
        private object GetOrCreateLabelLocker = new object();
        private object CreateLabelChildLocker = new object();
        private object CreateOrUpdateLocker = new object();

        public Datastore Datastore { get; }

        private Datastore MainDatastoreGetter()
        {
            // The main datastore describes the calspids table itself under the spid "spids".
            var rt = GetOrCreate(new Datastore.Model { Name = Spid, DatabaseTable = DatastoreTable });
            CreateSolriVanUsersDatastore();
            return rt;
        }

        private void CreateSolriVanUsersDatastore()
        {
            GetOrCreate(new Datastore.Model { Name = "system-users", DatabaseTable = "users" });
        }


        private Cached<ConcurrentDictionary<int, Datastore>> _All { get; }
        public ConcurrentDictionary<int, Datastore> All => _All.Value;


        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;

        private Lazy<DatastoreTypes> _Types { get; }
        private DatastoreTypes Types => _Types.Value;

        private Lazy<ConcurrentDictionary<string, Datastore>> _LookUp { get; }
        private ConcurrentDictionary<string, Datastore> LookUp => _LookUp.Value;
        private ConcurrentDictionary<string, Datastore> LookUpGetter()
        {
            var rt = new ConcurrentDictionary<string, Datastore>();
            // Keys are cleaned the same way as incoming names, so "News" and " news " find the
            // same entry; if two records clean to one key, the first one in All wins.
            foreach (var item in All.Values) rt.TryAdd(SpidCleaner(item.Spid), item);

            return rt;
        }

        /// <summary>
        /// Lowers and trims, so "  News " becomes "news"; every lookup and insert into LookUp goes
        /// through this.
        /// </summary>
        private string SpidCleaner(string spid) => spid.ToLower().Trim();

        /// <summary>
        /// Returns null for an unknown id and never creates.
        /// </summary>
        public Datastore Get(int id)
        {
            if (All.TryGetValue(id, out var item)) return item;

            return null;
        }

        private ConcurrentDictionary<int, Datastore> AllGetter()
        {
            var rt = new ConcurrentDictionary<int, Datastore>();
            foreach (var item in Database.Tables.GetOrCreate(DatastoreTable).Records.Fetch())
            {
                // Rows with an empty name, and instances without a Spid, are left out of the
                // cache.
                if (item.Data.Get("name").IsEmpty()) continue;
                var instance = CreateInstance(item);
                if (instance == null || instance.Spid == null) continue;
                rt.TryAdd(item.Id, instance);
            }

            return rt;
        }

        /// <summary>
        /// On a failed insert the error is logged and null is returned; on success the record is
        /// wrapped and added to All under its record id, and callers add it to LookUp.
        /// </summary>
        private Datastore Create(Dictionary<string, string> data)
        {
            var r = Database.Tables.GetOrCreate(DatastoreTable).Records.Insert(data, new Selmelio.Database.TableInsertOptions(), out var record, out var errorMessage);
            if (!r)
            {
                Logger.Important($"Error creating datastore {data.Get("name")} because {errorMessage}");
                return null;
            }

            var rt = CreateInstance(record);
            All.TryAdd(rt.Id, rt);

            return rt;
        }

        /// <summary>
        /// The caller's model is changed in place to the cleaned name; the check before the lock is
        /// the fast path, and the check inside it stops two threads from inserting the same spid.
        /// </summary>
        public Datastore GetOrCreate(Datastore.Model data)
        {
            data.Name = SpidCleaner(data.Name);
            if (LookUp.TryGetValue(data.Name, out var instance)) return instance;

            lock (GetOrCreateLocker)
            {
                if (LookUp.TryGetValue(data.Name, out instance)) return instance;

                instance = Create(data);
                // Create(Datastore.Model) has already registered the cleaned name, so this TryAdd
                // only succeeds if that step did not.
                LookUp.TryAdd(data.Name, instance);
                return instance;
            }
        }

        public Datastore GetOrCreate(WebsiteDatabase db, string datastoreName)
        {
            var rt = GetOrCreate(datastoreName);
            // The DatabaseKey setter runs only when the key actually differs.
            if (rt.DatabaseKey != db.Key) rt.DatabaseKey = db.Key;

            return rt;
        }

        /// <summary>
        /// A name without the "-label" suffix is created as a child of its own label: asking for
        /// "news" first gets or creates "news-label", then creates "news" with ParentDatastoreName
        /// "news-label".
        /// </summary>
        public Datastore GetOrCreate(string datastoreName)
        {
            datastoreName = SpidCleaner(datastoreName);
            if (LookUp.TryGetValue(datastoreName, out var datastore)) return datastore;

            lock (GetOrCreateLocker)
            {
                if (LookUp.TryGetValue(datastoreName, out datastore)) return datastore;

                //spids labels
                if (datastoreName.EndsWith("-label")) return GetOrCreateLabel(datastoreName);

                var parent = GetOrCreateLabel($"{datastoreName}-label");
                return CreateLabelChild(parent, datastoreName);
            }
        }

        private Datastore GetOrCreateLabel(string labelSpid)
        {
            labelSpid = SpidCleaner(labelSpid);
            if (LookUp.TryGetValue(labelSpid, out var label)) return label;

            lock (GetOrCreateLabelLocker)
            {
                if (LookUp.TryGetValue(labelSpid, out label)) return label;

                // The label record gets only a name, and since it ends in "-label", DatastoreTypes
                // builds it as a DatastoreLabel.
                return Create(new Datastore.Model { Name = labelSpid });
            }
        }

        private Datastore CreateLabelChild(Datastore label, string datastoreName)
        {
            datastoreName = SpidCleaner(datastoreName);
            if (LookUp.TryGetValue(datastoreName, out var item)) return item;
            lock (CreateLabelChildLocker)
            {
                if (LookUp.TryGetValue(datastoreName, out item)) return item;

                // The table name is the spid passed through Strip("-"), and the display label is
                // the spid with dashes turned into spaces, then capitalized.
                var childData = new Datastore.Model
                {
                    Name = datastoreName,
                    DatabaseTable = datastoreName.Strip("-"),
                    Label = datastoreName.DoReplace("-", " ").Capitalize(),
                    ParentDatastoreName = label?.Spid
                };

                //create
                item = Create(childData);

                //add 
                label?.AddChildDatastore(datastoreName, true);

                return item;
            }


        }

        private Datastore CreateInstance(Database.Record item)
        {
            // The record's raw "name" column, not a cleaned spid, chooses the type in
            // DatastoreTypes.
            return Types.CreateInstance(item.Get<string>("name"), item);
        }

        public bool Get(string spid, out Datastore datastore)
        {
            // A lookup only; unlike Get(string), this overload never creates a datastore.
            return LookUp.TryGetValue(SpidCleaner(spid), out datastore);
        }

        public Datastore Get(string spid)
        {
            // Unknown spids are created, along with their "-label" parent.
            return GetOrCreate(spid);
        }

        public void DeDupe(WebsiteRequest req)
        {
            var removed = DeDupe();
            // The toast is skipped when there is no request.
            req?.AddToastResponse($"Duplicate Datastores Removed: {removed}.");
        }

        /// <summary>
        /// Keeps the first row seen for each lowercased name and deletes every later row with that
        /// name by id, returning how many were deleted; deleted rows are not removed from All or
        /// LookUp.
        /// </summary>
        private int DeDupe()
        {
            var toRemove = new List<int>();
            var datastores = new List<string>();
            int total = 0;
            var table = Database.Tables.Get(DatastoreTable);
            if (table == null) return 0;

            Database.Tables.Get(DatastoreTable).Select("", "name,id", 0, row =>
            {
                var id = row.Get<int>("id");
                var name = row.Get<string>("name").ToLower();

                if (!datastores.Contains(name)) { datastores.Add(name); }
                else { toRemove.Add(id); }
                total++;
            });

            // Each duplicate is removed by its own DELETE statement, and the error output is
            // discarded.
            foreach (var item in toRemove) Database.Execute($"DELETE FROM {Datastores.DatastoreTable} where id={item}", out var e);
            return toRemove.Count;
        }

        public bool Get(int id, out Datastore item)
        {
            return All.TryGetValue(id, out item);
        }

        /// <summary>
        /// Inserts without checking LookUp first, then registers the new datastore under its Name.
        /// </summary>
        public Datastore Create(Datastore.Model model)
        {
            model.Name = SpidCleaner(model.Name);
            var rt = Create(model.ToCreate());
            LookUp.TryAdd(rt.Name, rt);
            return rt;
        }

        public void Update(Datastore item, Datastore.Model model)
        {
            if (item == null || model == null) return;
            var updateData = model.ToUpdate(item);
            // An update is written only when ToUpdate reports changed fields; the error output is
            // discarded.
            if (updateData.Count > 0) item.Update(updateData, out var e);
        }

        public Datastore CreateOrUpdate(Datastore.Model itemData)
        {
            // The existence check uses LookUp only, so it matches on the cleaned spid.
            if (Get(itemData.Name, out var item))
            {
                Update(item, itemData);
                return item;
            }
            lock (CreateOrUpdateLocker)
            {
                //maybe something else snuck in and created it while we waited
                if (Get(itemData.Name, out item))
                {
                    Update(item, itemData);
                    return item;
                }
                return Create(itemData);
            }

        }
    }
}

/*
 * Writes and reads log entries for CMS items and gives item collections one stored item per known
 * type. OfItemLogs instances are cached statically by datastore spid and item id, so all callers
 * in the process share one per item. Entries go to a table named after the item's datastore table
 * with "_aflogs" appended, and each row is tagged with the item's id in parentid. OfItemLog wraps
 * a fetched record and reads name, parentid and createdat from it on demand.
 * OfItemsAbstractSingletons indexes items by a type-name column when it is built and creates one
 * item for each known type that has none yet.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Sitepages.CMS
{
    #region DataStoreArtifactsses
    public class OfItemLogs
    {
        /// <summary>
        /// Check-then-add is not atomic: two threads racing on a new item may each build an
        /// instance, and the one whose TryAdd fails returns its own copy, which is not cached.
        /// </summary>
        internal static OfItemLogs Get(OfItem item)
        {
            var datastoreCache = GetDatastoreCache(item.DatastoreItem.Spid);
            if (datastoreCache.TryGetValue(item.Id, out var rt)) return rt;

            rt = new OfItemLogs(item);
            datastoreCache.TryAdd(item.Id, rt);

            return rt;
        }

        /// <summary>
        /// Same check-then-add pattern as Get, one inner dictionary per spid.
        /// </summary>
        private static ConcurrentDictionary<int, OfItemLogs> GetDatastoreCache(string spid)
        {
            if (Cache.TryGetValue(spid, out var rt)) return rt;

            rt = new ConcurrentDictionary<int, OfItemLogs>();
            Cache.TryAdd(spid, rt);

            return rt;
        }

        private static ConcurrentDictionary<string, ConcurrentDictionary<int, OfItemLogs>> Cache { get; } = new();


        public OfItem Parent { get; }
        public OfItemLogs(OfItem parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// For an item whose datastore table is "news", its logs go to "news_aflogs".
        /// </summary>
        private string GetTableName() => $"{Parent.DatastoreItem.Datastore.Table}_aflogs";
        /// <summary>
        /// GetOrCreate runs on every call, so the log table is created on the first write or read.
        /// </summary>
        private DatabaseTable GetTable() => Parent.WEBSITE.DATABASE.Tables.GetOrCreate(GetTableName());

        public void Add(string text)
        {
            var data = new OfItemLog.Serializable
            {
                ParentId = Parent.Id,
                Name = text,
                CreatedAt = DateTime.UtcNow
            };

            // Whether the insert succeeded and any error message are discarded.
            Create(data, out _, out _);
        }

        /// <summary>
        /// The values are written into the record beside the text, parent id and time.
        /// </summary>
        public void Add(string text, Dictionary<string, string> values)
        {
            var data = new OfItemLog.Serializable
            {
                ParentId = Parent.Id,
                Name = text,
                CreatedAt = DateTime.UtcNow
            };

            Create(data, out _, out _, values);
        }

        /// <summary>
        /// Extra values are applied after the serialized fields, so they can overwrite them, and
        /// parentid is set last, so no extra value can change which item the log belongs to.
        /// </summary>
        private bool Create(OfItemLog.Serializable data, out OfItemLog item, out string errorMessage, Dictionary<string, string> values = null)
        {
            var dataSet = data.ToCreate();
            foreach (var value in values ?? new Dictionary<string, string>())
            {
                dataSet[value.Key] = value.Value;
            }
            dataSet["parentid"] = Parent.Id.ToString();

            if (!GetTable().Insert(dataSet, false, out var record, out errorMessage))
            {
                item = null;
                return false;
            }

            item = new OfItemLog(record);
            return true;
        }

        public bool Fetch(out OfItemLog[] items, out string errorMessage) => Fetch(0, out items, out errorMessage);
        /// <summary>
        /// Rows are filtered by the parent id and returned newest first by id; the one-argument
        /// overload passes a limit of 0. This method always returns true with a null error message.
        /// </summary>
        public bool Fetch(int limit, out OfItemLog[] items, out string errorMessage)
        {
            var table = GetTable();
            var sql = new Database.SqlStatements.Select(table)
            {
                Where = $"{OfItemLog.ParentIdKey}={Parent.Id}",
                Limit = limit,
                OrderBy = $"id desc"
            };

            items = table.Records.Fetch(sql, (data) => new OfItemLog(data));
            errorMessage = null;
            return true;
        }
    }
    public class OfItemLog
    {
        internal const string ParentIdKey = "parentid";

        //lets you get on demand simple properties from raw data
        public Database.Record Data { get; }

        /// <summary>
        /// The record is kept as given, and each property reads from it on every access.
        /// </summary>
        public OfItemLog(Database.Record record)
        {
            Data = record;
        }


        public string Name => Data.Get<string>("name");
        public int ParentId => Data.Get<int>(ParentIdKey);
        public DateTime CreatedAt => Data.Get<DateTime>("createdat");

        public Serializable ToSerializable() => new Serializable(this);
        /// <summary>
        /// Carries the log's fields for creation; the copy constructor reads them from an existing
        /// log.
        /// </summary>
        public class Serializable : Database.Collections.Serializable
        {
            public Serializable() { }
            public Serializable(OfItemLog log)
            {
                Name = log.Name;
                ParentId = log.ParentId;
                CreatedAt = log.CreatedAt;
            }
            public int ParentId { get; set; }
            public DateTime CreatedAt { get; set; }
        }
    }
    #endregion
    #region DataStoreArtifactsses

    /// <summary>
    /// Applies only to classes, once per class, and is not passed down to subclasses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class SingletonAttribute : System.Attribute
    {
        public bool AutoCreate { get; set; } = true;
    }
    /// <summary>
    /// Builds ByType over the collection's items, then calls CreateSingletons, so a missing item
    /// for each known type is stored once the constructor finishes.
    /// </summary>
    public abstract class OfItemsAbstractSingletons<T, TModel> : OfItemsAbstracts<T, TModel> where T : OfItem where TModel : OfItemModel<T>
    {
        public OfItemsAbstractSingletons(iWebsite website, string spid, string typeNameKey) : this(website.Databases.Primary, spid, typeNameKey) { }
        /// <summary>
        /// Without an explicit key, the type name is read from the "__typename__" column.
        /// </summary>
        public OfItemsAbstractSingletons(iWebsite website, string spid) : this(website, spid, "__typename__") { }
        public OfItemsAbstractSingletons(WebsiteDatabase websiteDatabase, string spid) : this(websiteDatabase, spid, "__typename__") { }
        public OfItemsAbstractSingletons(WebsiteDatabase websiteDatabase, string spid, string typeNameKey) : base(websiteDatabase, spid, typeNameKey)
        {
            // ByType must be built before CreateSingletons, which uses it to find which types
            // already have an item.
            ByType = Lookups.Create((i) => i.Data.Get<string>(TypeNameKey));
            CreateSingletons();
        }
        abstract public T Create(Type type);
        protected OfItems<T>.OfItemsLookup<string> ByType { get; }

        //code to insert a definiton for each custom Asset type in the datastore
        private void CreateSingletons()
        {
            // A type is missing when no item's type-name value equals its FullName; the default
            // type is never created here, and the others are created in FullName order through the
            // subclass's Create(Type), each one logged.
            var _default = GetDefaultType();
            var missing = new ConcurrentDictionary<string, Type>();
            foreach (var item in Types.Values.ToArray()) if (!ByType.TryGetValue(item.FullName, out _)) missing.TryAdd(item.FullName, item);

            foreach (var item in missing.Values.Where(t => t.FullName != _default.FullName).OrderBy(t => t.FullName).ToArray())
            {
                Create(item);
                Logger.Important($"Created Singleton: {item.FullName}");
            }
        }

        /// <summary>
        /// Returns null when no item has this type's full name, or when the stored item is not a
        /// TType.
        /// </summary>
        public TType Get<TType>() where TType : class
        {
            var typeName = typeof(TType).FullName;
            if (ByType.TryGetValue(typeName, out var item)) return item as TType;

            return default;
        }
        /// <summary>
        /// Unlike the other overload, this cast throws if the stored item with this type name is
        /// not a TType; false with a default item means no item was found.
        /// </summary>
        public bool Get<TType>(out TType item) where TType : T
        {
            var typeName = typeof(TType).FullName;
            if (ByType.TryGetValue(typeName, out var rt))
            {
                item = (TType)(object)rt;
                return true;
            }

            item = default;
            return false;
        }

    }
    #endregion
}

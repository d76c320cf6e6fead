/*
 * Records and reads site activity log entries in a lazily loaded database table. One process-wide
 * API object gives access to the log collection and its settings. APIExtensions.LogsAPI builds
 * that API once, and the API creates Logs and a Settings record on first read. Constructing Logs
 * creates the action and date indexes unless the settings already mark them as created. Writes are
 * gated by the static API.IsEnabled flag and handed to the website's action queue. The list reads
 * skip entries whose action is 'opened' and return entries newest first by id.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.SqlStatements;
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Logs
{
    public class Logs : TableItems<Log, Log.Model>
    {
        /// <summary>
        /// Row cap for the first page of GetLatest; the other list queries use a fixed limit of 33
        /// instead.
        /// </summary>
        const int PerPage = 100;

        API API { get; }
        public iWebsite Application => API.WEBSITE;

        /// <summary>
        /// Binds to the sitepageslogs table, creating it if absent, and marks it lazy before index
        /// setup runs.
        /// </summary>
        public Logs(API api) : base(api.WEBSITE.DATABASE.Tables.GetOrCreate("sitepageslogs"))
        {
            API = api;
            Table.IsLazy = true;

            CreateIndexIfNecessary();
        }

        /// <summary>
        /// Creates byaction, then bydate, and sets the settings flag only when both succeed. A
        /// failure logs and returns with the flag still false, so a later call tries again. Reading
        /// API.Settings here forces the lazy Settings load.
        /// </summary>
        internal void CreateIndexIfNecessary()
        {
            if (!API.Settings.IsIndexCreated)
            {
                if (!Table.CreateIndex(new CreateIndex("byaction", Table, "action"), out var error))
                {
                    ConsoleLogger.Important(API.WEBSITE, GetType(), $"failed to create byaction index because {error}");
                    return;
                }

                if (!Table.CreateIndex(new CreateIndex("bydate", Table, "dateadded"), out error))
                {
                    ConsoleLogger.Important(API.WEBSITE, GetType(), $"failed to create bydate index because {error}");
                    return;
                }

                API.Settings.IsIndexCreated = true;
            }
        }

        public override Log CreateInstance(DatabaseTableRecord row)
        =>
            new Log(row);

        public Log[] For(string spid, int id, int page)
        {
            // Doubles single quotes so the value can sit inside the quoted literal, e.g. a'b
            // becomes a''b; a null spid interpolates as an empty literal.
            var safeSpid = spid?.Replace("'", "''");
            // spid and id select one item's entries, capped at 33 rows, newest id first.
            var logs = Table.Records.Fetch<Log>(new Select(Table) { Where = $"spid='{safeSpid}' and itemid='{id}' and action <> 'opened'", Limit = 33, OrderBy = "id desc" }, row => CreateInstance(row));
            // Sorts again by Id descending in memory, so the order does not depend on how Fetch
            // returns rows.
            return logs.OrderByDescending(l => l.Id).ToArray();
        }

        public Log[] GetLatest(int earliestId)
        {
            // Zero means no known lower bound, so only the newest PerPage entries are returned.
            if (earliestId == 0)
            {
                var all = Table.Records.Fetch(new Select(Table) { Where = "action <> 'opened'", Limit = PerPage, OrderBy = "id desc" }).Select(r => CreateInstance(r));
                return all.OrderByDescending(l => l.Id).ToArray();
            }

            // Otherwise returns every entry from earliestId upward with no row cap; e.g.
            // earliestId 500 with newest id 620 yields up to 121 rows, ids 620 down to 500.
            var allEverything = Table.Records.Fetch(new Select(Table) { Where = $"action <> 'opened' and id >= {earliestId}", OrderBy = "id desc" }).Select(r => CreateInstance(r));
            return allEverything.OrderByDescending(l => l.Id).ToArray();
        }

        /// <summary>
        /// Pages backward: returns up to 33 entries with ids strictly below earliestId, so passing
        /// the smallest id already shown continues the list without repeating it.
        /// </summary>
        public Log[] GetMore(int earliestId)
        {
            // does not include opened log items                        
            var more= Table.Records.Fetch(new Select(Table) { Where = $"action <> 'opened' and id < {earliestId}", Limit = 33, OrderBy = "id desc" }).Select(r => CreateInstance(r));
            return more.OrderByDescending(l => l.Id).ToArray();
        }

        public void Add(Selmelio.Module.Logs.Log.Options options)
        {
            Create(options);
        }

        /// <summary>
        /// Returns without queuing when logging is disabled. Otherwise the insert runs later from
        /// the action queue, so Add returns before the row exists and the insert error stays inside
        /// the queued action.
        /// </summary>
        void Create(Log.Options logOptions)
        {
            if (!API.IsEnabled)
                return;

            Application.ActionQueue.Add(() => Table.InsertQuick(logOptions.ToDictionary(), out var error));
        }

        /// <summary>
        /// Stores text as the past-tense action word of a new entry.
        /// </summary>
        public void Add(string text)
        {
            if (!API.IsEnabled)
                return;

            Add(new Log.Options() { PastTenseActionWord = text });
        }

        /// <summary>
        /// Stores text as the entry text with DebugLevel set to 1.
        /// </summary>
        public void Trace(string text)
        {
            if (!API.IsEnabled)
                return;

            Add(new Log.Options() { DebugLevel = 1, Text = text });
        }

        /// <summary>
        /// The entry of that id, as the fetch requests give it; false when there is none.
        /// </summary>
        public bool View(int id, out Log.Serializable result)
        {
            // Converts with ToSerializable only when Get finds the row; the return value is then
            // taken from whether result is non-null.
            result = Get(id, out var log) ? log.ToSerializable() : null;
            return result != null;
        }
    }

    /// <summary>
    /// Per-website entry point; Logs and Settings are each built only on first read.
    /// </summary>
    public class API
    {
        public const string Module = "Logs";

        public iWebsite WEBSITE { get; }

        public API(iWebsite application)
        {
            WEBSITE = application;
            // Passing this lets Logs reach Settings and IsEnabled; because the Logs constructor
            // reads Settings, the first Logs access also loads Settings.
            _Logs = ApplicationExtensions.GetLazy(() => new Logs(this));
            _Settings = ApplicationExtensions.GetLazy<Settings>(SettingsGetter);
        }

        /// <summary>
        /// Static, so it switches logging for every API instance in the process, not only this
        /// website.
        /// </summary>
        public static bool IsEnabled { get; set; } = true;


        Lazy<Logs> _Logs { get; }
        public Logs Logs => _Logs.Value;


        Lazy<Settings> _Settings { get; }
        public Settings Settings => _Settings.Value;
        /// <summary>
        /// Settings live in the first item of the logs-settings datastore, which is created on
        /// first read if none exists.
        /// </summary>
        Settings SettingsGetter() => new Settings(this, WEBSITE.Datastores.GetOrCreate("logs-settings").Items.FirstOrCreate());


    }

    public static class APIExtensions
    {

        // "The Instance" pattern: 
        // https://csharpindepth.com/articles/singleton
        static API API = null;
        static object APIInitializationLocker = new object();

        /// <summary>
        /// Double-checked locking: the unlocked check serves the common case, and the check inside
        /// the lock stops two threads that both saw null from building two APIs. After the first
        /// call, the application argument of later calls is not used.
        /// </summary>
        public static API LogsAPI(this iWebsite application)
        {
            if (API != null)
                return API;

            lock (APIInitializationLocker)
            {
                if (API != null)
                    return API;

                return API = new API(application);
            }
        }
    }


    // ------ S e t t i n g s -------------- 
    public class Settings : OfItem
    {
        public const string Spid = "logs-settings";
        API API { get; }

        public Settings(API api, DatastoreItem item) : base(item)
        {
            API = api;
        }

        /// <summary>
        /// Persisted flag read by CreateIndexIfNecessary; the setter updates the stored item data
        /// under isindexcreated.
        /// </summary>
        internal bool IsIndexCreated
        {
            get => Data.Get<bool>("isindexcreated");
            set => Data.Update("isindexcreated", value);
        }
    }


    public class Plugin : Selmelio.Sitepages.CMS.Plugin
    {
        public Plugin(iWebsite website) : base(website)
        { 
        }
    }
}

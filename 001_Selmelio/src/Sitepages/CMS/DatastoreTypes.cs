/*
 * Maps datastore spids to Datastore subclasses found among the website's plugins, and builds the
 * right Datastore object for a record. The map is built once, on first use, from each plugin type
 * marked with DatastoreAttribute, and every spid listed on that attribute points to its type.
 * CreateInstance(string, Record) prefers a mapped type, then falls back to DatastoreLabel for
 * label records and to a plain Datastore otherwise.
 */
using Selmelio.Core;
using Selmelio.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selmelio.Sitepages.CMS
{
    public class DatastoreTypes
    {
        private iWebsite WEBSITE { get; }
        public DatastoreTypes(iWebsite website)
        {
            WEBSITE = website;
            // Passing true makes the Lazy thread-safe, so the plugin scan in AllGetter runs once
            // even when several threads ask for a type at the same moment.
            _All = new Lazy<ConcurrentDictionary<string, Type>>(AllGetter, true);
        }

        private Lazy<ConcurrentDictionary<string, Type>> _All { get; }
        private ConcurrentDictionary<string, Type> All => _All.Value;

        private ConcurrentDictionary<string, Type> AllGetter()
        {
            var rt = new ConcurrentDictionary<string, Type>();
            var t = typeof(Datastore);
            var att = typeof(DatastoreAttribute);
            foreach (var item in WEBSITE.Plugins.TypesFor<Datastore>().Where(t => t.IsDefined(att)))
            {
                var a = item.GetCustomAttribute<DatastoreAttribute>();
                if (a == null) continue;
                // TryAdd keeps the first type seen for a spid, so a later plugin claiming the same
                // spid is ignored; keys are compared exactly, with no lowering or trimming.
                foreach (var spid in a.Spids) rt.TryAdd(spid, item);
            }

            return rt;
        }

        /// <summary>
        /// This is static, so replacing it changes how stores are built for every website; types
        /// must have a constructor that takes the website and a Record.
        /// </summary>
        public static Func<Type, Record, Datastore> InstanceCreator { get; set; } = (type, data) => Activator.CreateInstance(type, Website.INSTANCE, data) as Datastore;
        private Datastore CreateInstance(Type type, Record record) => InstanceCreator(type, record);

        internal Datastore CreateInstance(string spid, Record record)
        {
            //is a custom typ declared
            if (All.TryGetValue(spid, out var type)) return CreateInstance(type, record);

            //a label
            var tableName = record.Get<string>("spidtable");
            // A record counts as a label when its spid ends in "-label", or when both spidtable
            // and aliasofspid are empty; "news-label" gives a DatastoreLabel, while "news" with
            // spidtable "news" gives a plain Datastore.
            if (spid.EndsWith("-label") || (tableName.IsEmpty() && record.Get<string>("aliasofspid").IsEmpty())) return new DatastoreLabel(WEBSITE, record);


            //default

            return new Datastore(WEBSITE, record);
        }
    }
}

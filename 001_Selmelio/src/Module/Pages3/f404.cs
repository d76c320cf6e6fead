using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// A path that was requested but not found. The name holds the path; the count and the time
    /// of the last request are kept with it.
    /// </summary>
    public class f404 : OfItem
    {
        public const string Spid = "pages-404s";

        public f404(DatastoreItem item) : base(item)
        {
        }

        public int Count
        {
            get => Data.Get<int>("count");
            set => DatastoreItem.Update("count", value);
        }

        public DateTime Last
        {
            get => Data.Get<DateTime>("lastrequest");
            set => DatastoreItem.Update("lastrequest", value);
        }
    } // f404

    /// <summary>
    /// The paths that were requested but not found.
    /// </summary>
    public class f404s : OfItems<f404>
    {
        public f404s(API api) : base(api.WEBSITE, f404.Spid)
        {
            API = api;
            ByPath = Lookups.Create(i => i.Name);
        }

        private API API { get; }

        private OfItemsLookup<string> ByPath { get; }

        private object LogLocker = new object();

        public override f404 CreateInstance(DatastoreItem datastoreItem) => new f404(datastoreItem);

        /// <summary>
        /// Counts one more request of the path, adding the path the first time it is missed.
        /// </summary>
        public f404 Log(string path)
        {
            lock (LogLocker)
            {
                if (ByPath.TryGetValue(path, out var item))
                {
                    item.Count++;
                    item.Last = DateTime.Now;
                    return item;
                }

                return Create(new Dictionary<string, string>
                {
                    { "name", path },
                    { "count", "1" },
                    { "lastrequest", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                    { "active", "1" },
                });
            }
        }
    } // f404s
}

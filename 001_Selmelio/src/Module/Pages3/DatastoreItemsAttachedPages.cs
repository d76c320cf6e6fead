/*
 * Caches one attached-page object per datastore item, grouped by the datastore's Spid and keyed by
 * item id, so repeated requests for the same item return the same object.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Collections.Concurrent;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Handles <see cref="DatastoreItemAttachedPage"/>.
    /// </summary>
    public class DatastoreItemsAttachedPages
    {
        private API API { get; }
        private ConcurrentDictionary<string, ConcurrentDictionary<int, DatastoreItemAttachedPage>> Datastores { get; } = new ConcurrentDictionary<string, ConcurrentDictionary<int, DatastoreItemAttachedPage>>();
        private object GetLocker = new object();

        public DatastoreItemsAttachedPages(API api)
        {
            API = api;
        }

        public DatastoreItemAttachedPage Get(DatastoreItem datastoreItem)
        {
            // The group for a datastore is created the first time one of its items is requested.
            if (!Datastores.TryGetValue(datastoreItem.Datastore.Spid, out var items))
            {
                items = new ConcurrentDictionary<int, DatastoreItemAttachedPage>();
                Datastores.TryAdd(datastoreItem.Datastore.Spid, items);
            }
            // Lock-free fast path for items already cached. The lock below guards only creation,
            // and the second lookup inside it keeps two threads from each creating an object for
            // the same item.
            if (items.TryGetValue(datastoreItem.Id, out var item))
            {
                return item;
            }
            lock (GetLocker)
            {
                if (items.TryGetValue(datastoreItem.Id, out item))
                {
                    return item;
                }
                item = new DatastoreItemAttachedPage(API, datastoreItem);
                items.TryAdd(datastoreItem.Id, item);
                return item;
            }
        }
    }
}

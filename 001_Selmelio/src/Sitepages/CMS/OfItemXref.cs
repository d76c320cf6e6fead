/*
 * Abstract cross-reference that builds its database-level base from a datastore item's data, with
 * JSON reference loops ignored.
 */
using Selmelio.Database;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS 
{
    [JsonObject(ItemIsReference = true, ItemReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
    public abstract class OfItemXref<T1, T2> : Database.Collections.OfItemXref<T1, T2> where T1 : OfItem where T2 : OfItem
	{
		public OfItemXref(DatastoreItem item) : base(item.Data)
        {

        }
	}
}

using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Base of the module's datastore items that keep a reference to the Pages API.
    /// </summary>
    public abstract class Item : OfItem, iItem
    {
        protected Item(API api, DatastoreItem item) : base(item)
        {
            API = api;
        }

        public API API { get; }
    } // Item
}

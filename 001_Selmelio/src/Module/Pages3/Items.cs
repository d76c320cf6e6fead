using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Base of the module's collections that keep a reference to the Pages API; the items are read
    /// from the datastore named by the spid.
    /// </summary>
    public abstract class Items<T> : OfItems<T> where T : Item
    {
        protected Items(API api, string spid) : base(api.WEBSITE, spid)
        {
            API = api;
        }

        public API API { get; }
    } // Items<T>

    /// <summary>
    /// Same as <see cref="Items{T}"/>, with typed model-based create and update.
    /// </summary>
    public abstract class Items<T, TModel> : OfItems<T, TModel> where T : Item where TModel : OfItemModel<T>
    {
        protected Items(API api, string spid) : base(api.WEBSITE, spid)
        {
            API = api;
        }

        public API API { get; }
    } // Items<T, TModel>
}

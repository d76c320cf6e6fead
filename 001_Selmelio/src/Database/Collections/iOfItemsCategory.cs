namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The items of a master collection that belong to one parent, in list order.
    /// </summary>
    public interface iOfItemsCategory<T> : Selmelio.Sitepages.CMS.iOfItemsCategory where T : OfItem
    {
        OfItems<T> Master { get; }

        /// <summary>
        /// Places the item before the other one, or at the end when before is null.
        /// </summary>
        void SetListOrder(T item, T before);
    }
} // Selmelio.Database.Collections

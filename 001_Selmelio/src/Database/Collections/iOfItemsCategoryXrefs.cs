namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The items linked to one owner through links kept in another collection; an item is
    /// included or left out by adding or removing its link.
    /// </summary>
    public interface iOfItemsCategoryXrefs<T> where T : OfItem
    {
        IEnumerable<T> All { get; }
        bool Contains(int id);
        void Add(T item);
        bool Remove(T item, out string errorMessage);
    }
} // Selmelio.Database.Collections

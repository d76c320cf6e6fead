namespace Selmelio.Database.Collections
{
    /// <summary>
    /// An index over the items of a collection, kept current as items are created, updated and
    /// deleted, and rebuilt on its next read after Invalidate.
    /// </summary>
    public interface IItemsLookup<T>
    {
        void OnCreate(T item);
        void OnUpdate(T item);
        void OnDelete(T item);
        void OnDelete(T[] items);
        void Invalidate();
    }

    /// <summary>
    /// One item per key.
    /// </summary>
    public interface IItemsLookup<T, TKey> : IItemsLookup<T>
    {
        bool TryGetValue(TKey key, out T item);
    }

    /// <summary>
    /// The items sharing a key.
    /// </summary>
    public interface IItemsLookupGroup<T, TKey> : IItemsLookup<T>
    {
        bool TryGetValue(TKey key, out T[] items);
    }
} // Selmelio.Database.Collections

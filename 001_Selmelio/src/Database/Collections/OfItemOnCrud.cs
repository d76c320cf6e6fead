namespace Selmelio.Database.Collections
{
    /// <summary>
    /// What a subscriber of a collection is told: an item created, updated or moved in a list,
    /// ids deleted, or the whole collection refreshed.
    /// </summary>
    public class OfItemOnCrud<T> where T : OfItem
    {
        public OfItemOnCrud(Action<T> onCreate, Action<T> onUpdate, Action<int[]> onDelete, Action<T> onListOrderUpdated, Action onRefresh)
        {
            OnCreate = onCreate;
            OnUpdate = onUpdate;
            OnDelete = onDelete;
            OnListOrderUpdated = onListOrderUpdated;
            OnRefresh = onRefresh;
        }

        public Action<T> OnCreate { get; }
        public Action<T> OnUpdate { get; }
        public Action<int[]> OnDelete { get; }
        public Action<T> OnListOrderUpdated { get; }
        public Action OnRefresh { get; }
    } // OfItemOnCrud
} // Selmelio.Database.Collections

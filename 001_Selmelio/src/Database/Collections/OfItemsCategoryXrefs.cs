namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The items linked to a parent through a collection of links, the parent being the first
    /// item of each link.
    /// </summary>
    public abstract class OfItemsCategoryXrefsAs1<TParent, T, TXrefItem> : iOfItemsCategoryXrefs<T>
        where TParent : OfItem
        where T : OfItem
        where TXrefItem : OfItemXref<TParent, T>
    {
        protected OfItemsCategoryXrefsAs1(TParent parent, OfItems<T> items, OfItemsXrefs<TParent, T, TXrefItem> xrefs)
        {
            Parent = parent;
            Items = items;
            Xrefs = xrefs;
        }

        public TParent Parent { get; }
        public OfItems<T> Items { get; }
        public OfItemsXrefs<TParent, T, TXrefItem> Xrefs { get; }

        /// <summary>
        /// Links to items that no longer exist are left out.
        /// </summary>
        public IEnumerable<T> All
        {
            get
            {
                foreach (var xref in Xrefs.AllFor1(Parent.Id))
                {
                    if (Items.Get(xref.Data.Get<int>(Xrefs.Item2Key), out var item)) yield return item;
                }
            }
        }

        public bool Contains(int id)
        {
            return Xrefs.Get(Parent.Id, id) != null;
        }

        public void Add(T item)
        {
            Xrefs.Add(Parent.Id, item.Id);
        }

        public bool Remove(T item, out string errorMessage)
        {
            return Xrefs.Remove(Parent.Id, item.Id, out errorMessage);
        }
    } // OfItemsCategoryXrefsAs1

    /// <summary>
    /// The items linked to a parent through a collection of links, the parent being the second
    /// item of each link.
    /// </summary>
    public abstract class OfItemsCategoryXrefsAs2<T, TParent, TXrefItem> : iOfItemsCategoryXrefs<T>
        where T : OfItem
        where TParent : OfItem
        where TXrefItem : OfItemXref<T, TParent>
    {
        protected OfItemsCategoryXrefsAs2(TParent parent, OfItems<T> items, OfItemsXrefs<T, TParent, TXrefItem> xrefs)
        {
            Parent = parent;
            Items = items;
            Xrefs = xrefs;
        }

        public TParent Parent { get; }
        public OfItems<T> Items { get; }
        public OfItemsXrefs<T, TParent, TXrefItem> Xrefs { get; }

        /// <summary>
        /// Links to items that no longer exist are left out.
        /// </summary>
        public IEnumerable<T> All
        {
            get
            {
                foreach (var xref in Xrefs.AllFor2(Parent.Id))
                {
                    if (Items.Get(xref.Data.Get<int>(Xrefs.Item1Key), out var item)) yield return item;
                }
            }
        }

        public bool Contains(int id)
        {
            return Xrefs.Get(id, Parent.Id) != null;
        }

        public void Add(T item)
        {
            Xrefs.Add(item.Id, Parent.Id);
        }

        public bool Remove(T item, out string errorMessage)
        {
            return Xrefs.Remove(item.Id, Parent.Id, out errorMessage);
        }
    } // OfItemsCategoryXrefsAs2
} // Selmelio.Database.Collections

namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The links between items of T1 and items of T2: each row holds the id of one under Item1Key
    /// and of the other under Item2Key.
    /// </summary>
    public abstract class OfItemsXrefs<T1, T2, TItem> : OfItems<TItem> where T1 : OfItem where T2 : OfItem where TItem : OfItemXref<T1, T2>
    {
        protected OfItemsXrefs(Database database, string table, string item1Key, string item2Key) : base(database, table)
        {
            Item1Key = item1Key;
            Item2Key = item2Key;
            ByItem1 = Lookups.CreateGroup(x => x.Data.Get<int>(Item1Key));
            ByItem2 = Lookups.CreateGroup(x => x.Data.Get<int>(Item2Key));
        }

        public string Item1Key { get; }
        public string Item2Key { get; }

        private OfItemsLookupGroup<int> ByItem1 { get; }
        private OfItemsLookupGroup<int> ByItem2 { get; }

        public TItem[] AllFor1(int item1Id)
        {
            return ByItem1.TryGetValue(item1Id, out TItem[] items) ? items : Array.Empty<TItem>();
        }

        public TItem[] AllFor2(int item2Id)
        {
            return ByItem2.TryGetValue(item2Id, out TItem[] items) ? items : Array.Empty<TItem>();
        }

        public TItem Get(int item1Id, int item2Id)
        {
            return AllFor1(item1Id).FirstOrDefault(x => x.Data.Get<int>(Item2Key) == item2Id);
        }

        /// <summary>
        /// The link, created when the two are not linked yet.
        /// </summary>
        public TItem Add(int item1Id, int item2Id)
        {
            return Get(item1Id, item2Id) ?? Create(new Dictionary<string, string>
            {
                { Item1Key, item1Id.ToString() },
                { Item2Key, item2Id.ToString() }
            });
        }

        public bool Remove(int item1Id, int item2Id, out string errorMessage)
        {
            var links = AllFor1(item1Id).Where(x => x.Data.Get<int>(Item2Key) == item2Id).ToArray();
            return Delete(links, out errorMessage);
        }
    } // OfItemsXrefs
} // Selmelio.Database.Collections

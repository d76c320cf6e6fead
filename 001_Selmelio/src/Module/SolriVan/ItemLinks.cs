using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// One link between two items, stored as a row holding the id of each (for example a user and
    /// one of its roles). Key1 and Key2 are the columns of the two ids.
    /// </summary>
    public abstract class ItemLink : OfItem
    {
        protected ItemLink(DatastoreItem item, string key1, string key2) : base(item)
        {
            Key1 = key1;
            Key2 = key2;
        }

        public string Key1 { get; }
        public string Key2 { get; }

        public int Item1Id => Data.Get<int>(Key1);
        public int Item2Id => Data.Get<int>(Key2);
    }

    /// <summary>
    /// The row written for a new link.
    /// </summary>
    public class ItemLinkModel<TLink> : OfItemData<TLink> where TLink : ItemLink
    {
        public ItemLinkModel(string key1, int item1Id, string key2, int item2Id)
        {
            Key1 = key1;
            Item1Id = item1Id;
            Key2 = key2;
            Item2Id = item2Id;
        }

        [Newtonsoft.Json.JsonIgnore] public string Key1 { get; }
        [Newtonsoft.Json.JsonIgnore] public int Item1Id { get; }
        [Newtonsoft.Json.JsonIgnore] public string Key2 { get; }
        [Newtonsoft.Json.JsonIgnore] public int Item2Id { get; }

        public override Dictionary<string, string> ToCreate()
        {
            return new Dictionary<string, string>()
            {
                { Key1, Item1Id.ToString() },
                { Key2, Item2Id.ToString() }
            };
        }
    }

    /// <summary>
    /// All the links of one kind, found by either of their two ids.
    /// </summary>
    public abstract class ItemLinks<TLink> : OfItems<TLink, ItemLinkModel<TLink>> where TLink : ItemLink
    {
        protected ItemLinks(SolriVan api, string spid, string key1, string key2) : base(api.WEBSITE, spid)
        {
            API = api;
            Key1 = key1;
            Key2 = key2;
            ByItem1 = Lookups.CreateGroup(i => i.Item1Id);
            ByItem2 = Lookups.CreateGroup(i => i.Item2Id);
        }

        protected SolriVan API { get; }
        public string Key1 { get; }
        public string Key2 { get; }

        internal Selmelio.Database.Collections.OfItems<TLink>.OfItemsLookupGroup<int> ByItem1 { get; }
        internal Selmelio.Database.Collections.OfItems<TLink>.OfItemsLookupGroup<int> ByItem2 { get; }

        private readonly object LinkLocker = new object();

        public TLink[] ForItem1(int item1Id)
        {
            return ByItem1.TryGetValue(item1Id, out var links) ? links : new TLink[0];
        }

        public TLink[] ForItem2(int item2Id)
        {
            return ByItem2.TryGetValue(item2Id, out var links) ? links : new TLink[0];
        }

        public bool IsLinked(int item1Id, int item2Id)
        {
            return ForItem1(item1Id).Any(l => l.Item2Id == item2Id);
        }

        /// <summary>
        /// Links the two items; an existing link is kept as it is.
        /// </summary>
        public void Link(int item1Id, int item2Id)
        {
            if (item1Id < 1 || item2Id < 1)
                return;

            lock (LinkLocker)
            {
                if (IsLinked(item1Id, item2Id))
                    return;

                Create(new ItemLinkModel<TLink>(Key1, item1Id, Key2, item2Id));
            }
        }

        /// <summary>
        /// Removes every link between the two items.
        /// </summary>
        public bool Unlink(int item1Id, int item2Id, out string errorMessage)
        {
            var links = ForItem1(item1Id).Where(l => l.Item2Id == item2Id).ToArray();

            if (links.Length == 0)
            {
                errorMessage = null;
                return true;
            }

            return Delete(links, out errorMessage);
        }

        /// <summary>
        /// Removes every link of an item that is being deleted.
        /// </summary>
        public void UnlinkItem1(int item1Id)
        {
            var links = ForItem1(item1Id);
            if (links.Length > 0)
                Delete(links, out _);
        }

        public void UnlinkItem2(int item2Id)
        {
            var links = ForItem2(item2Id);
            if (links.Length > 0)
                Delete(links, out _);
        }
    }

    /// <summary>
    /// The items of type T linked to one owner item (for example the roles of a user, or the users
    /// of a role). It backs the Add/Remove toggle columns of the managers.
    /// </summary>
    public class LinkedItems<T, TLink> : Selmelio.Database.Collections.iOfItemsCategoryXrefs<T>
        where T : OfItem
        where TLink : ItemLink
    {
        /// <param name="ownerIsItem1">True when the owner's id is the first id of the links.</param>
        public LinkedItems(ItemLinks<TLink> links, Func<Selmelio.Sitepages.CMS.OfItems<T>> masterGetter, int ownerId, bool ownerIsItem1)
        {
            Links = links;
            MasterGetter = masterGetter;
            OwnerId = ownerId;
            OwnerIsItem1 = ownerIsItem1;
        }

        private ItemLinks<TLink> Links { get; }
        private Func<Selmelio.Sitepages.CMS.OfItems<T>> MasterGetter { get; }
        public int OwnerId { get; }
        private bool OwnerIsItem1 { get; }

        private IEnumerable<int> Ids()
        {
            return OwnerIsItem1
                ? Links.ForItem1(OwnerId).Select(l => l.Item2Id)
                : Links.ForItem2(OwnerId).Select(l => l.Item1Id);
        }

        /// <summary>
        /// The linked items that still exist.
        /// </summary>
        public IEnumerable<T> All
        {
            get
            {
                var master = MasterGetter();
                var items = new List<T>();
                foreach (var id in Ids().Distinct())
                {
                    if (master.Get(id, out var item) && item != null)
                        items.Add(item);
                }
                return items;
            }
        }

        public int Count => All.Count();

        public bool Contains(int id)
        {
            return Ids().Contains(id);
        }

        public bool Contains(T item)
        {
            return item != null && Contains(item.Id);
        }

        /// <summary>
        /// True when one of the linked items is of type TT.
        /// </summary>
        public bool Contains<TT>() where TT : T
        {
            return All.Any(i => i is TT);
        }

        public void Add(T item)
        {
            if (item == null)
                return;

            if (OwnerIsItem1)
                Links.Link(OwnerId, item.Id);
            else
                Links.Link(item.Id, OwnerId);
        }

        public bool Remove(T item, out string errorMessage)
        {
            if (item == null)
            {
                errorMessage = "item is null";
                return false;
            }

            return OwnerIsItem1
                ? Links.Unlink(OwnerId, item.Id, out errorMessage)
                : Links.Unlink(item.Id, OwnerId, out errorMessage);
        }
    }
}

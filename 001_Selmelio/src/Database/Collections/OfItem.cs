using Selmelio.Core;
using Selmelio.Module.Search;

namespace Selmelio.Database.Collections
{
    /// <summary>
    /// An item of a collection, over one row. Its values are read from the row when asked for, so
    /// an update of the row shows at once.
    /// </summary>
    public abstract class OfItem
    {
        public const string NameKey = "name";
        public const string ActiveKey = "active";

        protected OfItem(Record data)
        {
            Data = data;
            _CustomData = new Lazy<Selmelio.Sitepages.CMS.DatastoreItemCustomData>(() => new Selmelio.Sitepages.CMS.DatastoreItemCustomData(Data), true);
            _ListOrders = new Lazy<OfItemListOrders>(() => new OfItemListOrders(Data), true);
        }

        public virtual int Id => Data.Id;

        public Record Data { get; }

        public virtual string Name
        {
            get => Data.Get(NameKey);
            set => Data.Update(NameKey, value);
        }

        public const string ListOrderKey = "listorder";

        /// <summary>
        /// The item's place in its list, lowest first.
        /// </summary>
        public virtual int ListOrder => ListOrders.Get(ListOrderKey);

        /// <summary>
        /// A row without an active value counts as enabled.
        /// </summary>
        public virtual bool IsEnabled
        {
            get => Data.Get(ActiveKey).IsEmpty() || Data.Get<bool>(ActiveKey);
            set => Data.Update(ActiveKey, value);
        }

        private Lazy<Selmelio.Sitepages.CMS.DatastoreItemCustomData> _CustomData { get; }
        public virtual Selmelio.Sitepages.CMS.DatastoreItemCustomData CustomData => _CustomData.Value;

        private Lazy<OfItemListOrders> _ListOrders { get; }
        public virtual OfItemListOrders ListOrders => _ListOrders.Value;

        /// <summary>
        /// The name of the store the item belongs to: its table, when the row knows it.
        /// </summary>
        public virtual string GetSpid()
        {
            return Data is DatabaseTableRecord record ? record.Table.Name : GetType().Name.ToLowerInvariant();
        }

        /// <summary>
        /// The words a search finds the item by: its name.
        /// </summary>
        public virtual string[] WordsToSearch()
        {
            return Name.IsEmpty() ? new string[0] : new[] { Name };
        }

        /// <summary>
        /// Words a search also finds the item by, counting less than WordsToSearch.
        /// </summary>
        public virtual string[] SecondarySearchPhrases()
        {
            return new string[0];
        }

        public virtual Phrases GetSearchPhrases()
        {
            return new Phrases(WordsToSearch()).Add(SecondarySearchPhrases());
        }

        /// <summary>
        /// Called when the collection the item belongs to is refreshed.
        /// </summary>
        public virtual void OnRefresh()
        {
        }

        /// <summary>
        /// Reads the row again and drops what was worked out from it.
        /// </summary>
        public virtual void Reload()
        {
            Data.Refresh();
            OnRefresh();
        }

        public override string ToString()
        {
            return $"{GetType().Name} [{Id}] {Name}";
        }
    } // OfItem
} // Selmelio.Database.Collections

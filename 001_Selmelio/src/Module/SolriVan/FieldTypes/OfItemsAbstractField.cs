/*
 * Makes the types registered in an OfItemsAbstracts master searchable as field values. Every type
 * in Master.Types is offered, and each one is named and identified by its full type name. The
 * master comes from the abstract MasterGetter, called lazily on first access.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    public abstract class OfItemsAbstractField<T,TModel> : SearchField<Type> where T : OfItem where TModel : OfItemModel<T>
    {
        public OfItemsAbstractField(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this._Master = new Func<OfItemsAbstracts<T, TModel>>(this.MasterGetter).GetLazy();
        }

        public abstract OfItemsAbstracts<T, TModel> MasterGetter();

        private Lazy<OfItemsAbstracts<T, TModel>> _Master { get; }

        public OfItemsAbstracts<T, TModel> Master => this._Master.Value;

        public virtual bool IsValid(T item)
        {
            return true;
        }

        /// <summary>
        /// Empty or "0" is checked before the lookup, so it never reaches Master; other values are
        /// looked up as type keys, and a missing key such as "Foo" yields "Item [Foo] not found".
        /// </summary>
        public override string GetCurrentValueName(string value)
        {
            if (value.IsEmpty() || value == "0")
            {
                return "<em>None Selected</em>";
            }
            if (!Master.Types.TryGetValue(value, out Type item))
            {
                return $"<em>Item [{value}] not found</em>";
            }
            return item.FullName;
        }

        public override Type[] GetItemsToSearch()
        {
            return Master.Types.Values.ToArray();
        }

        public override string GetName(Type item)
        {
            return item.FullName;
        }

        public override SearchResult ToSearchResult(Type item, Relevance relevance)
        {
            return new SearchResult(relevance, item.FullName, item.FullName);
        }
    }
}

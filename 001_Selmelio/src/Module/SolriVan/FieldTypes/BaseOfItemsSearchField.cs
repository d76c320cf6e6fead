/*
 * Adapts a master OfItems collection to the search-field base. GetItemsToSearch offers every item
 * that IsValid accepts, GetRelevance scores an item against a term by its search phrases, and
 * ToSearchResult packs the id, name and enabled flag into a result. The master comes from the
 * abstract MasterGetter through a lazy wrapper, so it is loaded at most once, on first use.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using Selmelio.Module.Do;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    public abstract class BaseOfItemsSearchField<T> : SearchField<T> where T : Selmelio.Database.Collections.OfItem
    {
        public BaseOfItemsSearchField(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this._Master = new Func<Selmelio.Database.Collections.OfItems<T>>(this.MasterGetter).GetLazy();
        }

        public abstract Selmelio.Database.Collections.OfItems<T> MasterGetter();

        private Lazy<Selmelio.Database.Collections.OfItems<T>> _Master { get; }

        public Selmelio.Database.Collections.OfItems<T> Master => this._Master.Value;

        public virtual bool IsValid(T item)
        {
            return true;
        }

        /// <summary>
        /// The master lookup is tried before the empty checks; if it fails, an empty value or "0"
        /// shows "None Selected", and any other value, such as "42", shows "Item [42] not found".
        /// </summary>
        public override string GetCurrentValueName(string value)
        {
            if (Master.Get(value.ToInteger(), out T item))
            {
                return GetName(item);
            }
            if (value.IsEmpty() || value == "0")
            {
                return "<em>None Selected</em>";
            }
            return $"<em>Item [{value}] not found</em>";
        }

        public override T[] GetItemsToSearch()
        {
            return Master.All.Values.Where(i => IsValid(i)).ToArray();
        }

        public override string GetName(T item)
        {
            return item.Name;
        }

        public override Relevance GetRelevance(T item, Term term)
        {
            return term.GetRelevance(item.GetSearchPhrases());
        }

        public override SearchResult ToSearchResult(T item, Relevance relevance)
        {
            SearchResult result = new SearchResult(relevance, item.Id, GetName(item), item.IsEnabled);
            result.Info["Value"] = item.Name;
            return result;
        }
    }
}

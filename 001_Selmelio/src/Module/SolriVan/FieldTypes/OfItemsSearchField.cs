/*
 * A base for search fields over a whole OfItems collection. The collection comes from the subclass
 * and is resolved lazily once per field instance. IsValid lets subclasses filter which items are
 * offered.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Search;
using System.Linq;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    public abstract class OfItemsSearchField<T> : SearchField<T> where T : OfItem
    {
        public abstract OfItems<T> MasterGetter();
        public OfItemsSearchField(DatastoreItem item, DatastoreField field) : base(item, field) 
        {
            _Master = ApplicationExtensions.GetLazy(MasterGetter);
        }
        private Lazy<OfItems<T>> _Master { get; }
        public OfItems<T> Master => _Master.Value;
        public virtual bool IsValid(T item) => true;
        public override string GetCurrentValueName(string value)
        {
            // The lookup runs before the empty check. So a value of "0" shows an item's name if
            // the collection holds id 0. Otherwise, empty or "0" reads as none selected.
            if(Master.Get(value.ToInteger(), out var item))
                return GetName(item);
            if(value.IsEmpty() || value == "0")
                return "<em>None Selected</em>";
            return $"<em>Item [{value}] not found</em>";
        }
        public override T[] GetItemsToSearch()
            => Master.All.Values.Where(i => IsValid(i)).ToArray();
        public override string GetName(T item) => item.Name;
        public override Relevance GetRelevance(T item, Term term)
            => term.GetRelevance(item.GetSearchPhrases());
        public override SearchResult ToSearchResult(T item, Relevance relevance)
        {
            var result = new SearchResult(relevance, item.Id, GetName(item), item.IsEnabled);
            result.Info["Value"] = item.Name;
            return result;
        }
    }
}

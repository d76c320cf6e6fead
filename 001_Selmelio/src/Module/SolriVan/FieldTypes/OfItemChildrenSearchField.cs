/*
 * A base for search fields whose choices are the children of a parent item. The parent's id is
 * read from the edited item's data under the field's parent-id key. Subclasses find the parent and
 * its child collection, and this class turns them into candidate lists, display names and search
 * results.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Search;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    public abstract class OfItemChildrenSearchField<TParent, T, TModel> : SearchField<T> 
        where TParent : OfItem 
        where T : OfItem
        where TModel : OfItemModel<T>
    {
        public abstract bool GetParent(int id, out TParent parent);
        public abstract OfItemChildren<TParent, T, TModel> GetCollection(TParent parent);
        public OfItemChildrenSearchField(DatastoreItem item, DatastoreField field) : base(item, field) 
        {
        }
        public virtual int ParentId() => Item.Data.Get<int>(Field.ParentIdKey);
        public virtual bool IsValid(T item) => true;
        public override string GetCurrentValueName(string value)
        {
            // Empty or "0" means nothing is chosen, and this is checked before any parent lookup.
            // A missing parent or child returns a not-found message showing the raw value.
            if (value.IsEmpty() || value == "0")
                return "<em>None Selected</em>";
            if (GetParent(ParentId(), out var parent)
                && GetCollection(parent).Get(value.ToInteger(), out var item))
                return GetName(item);
            return $"<em>Item [{value}] not found</em>";
        }
        public override T[] GetItemsToSearch()
        {
            // With no parent found the list is empty. Otherwise the collection's Ordered children
            // are returned.
            if (!GetParent(ParentId(), out var parent))
                return new T[0];
            return GetCollection(parent).Ordered;
        }
        public override string GetName(T item) => item.Name;
        public override Relevance GetRelevance(T item, Term term)
            => term.GetRelevance(item.GetSearchPhrases());
        public override SearchResult ToSearchResult(T item, Relevance relevance)
        {
            // Each result carries the item's id, name and enabled status, plus the name again
            // under "Value".
            var result = new SearchResult(relevance, item.Id, GetName(item), item.IsEnabled);
            result.Info["Value"] = item.Name;
            return result;
        }
    }
}

/*
 * Base for pluggable result filters. A concrete filter supplies a label, a per-value match test
 * and the options to offer, while the base narrows lists and packs the filter for the client.
 * SearcherFilters creates each filter, calls Filter during a search and calls ToSerializable when
 * reporting options.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Search
{
    public abstract class SearcherFilter<T> : iSearcherFilter<T> where T : OfItem
    {
        public iWebsite WEBSITE { get; }
        public int ListOrder { get; set; } = 99;
        public SearcherFilter(iWebsite website)
        {
            WEBSITE = website;
            // The key is the MD5 of the concrete type's full name, so it is stable and distinct
            // per filter type; request filter keys must carry this value to select the filter.
            Key = GetType().FullName.ToMD5();
        }
        public string Key { get; }
        public abstract string Label { get; }
        public virtual bool Filter(List<SearcherCacheItem<T>> items, string[] values)
        {
            // Iterates a copy so items can be removed from the live list, which the caller keeps
            // using; the return value is always true.
            foreach (var item in items.ToArray())
            {
                if (!this.IsMatch(item.Item, values))
                {
                    items.Remove(item);
                }
            }
            return true;
        }
        public bool IsMatch(T item, string[] values)
        {
            // Values combine as OR: one match keeps the item, and an empty values array matches
            // nothing.
            bool result = false;
            foreach (var val in values)
            {
                if (IsMatch(item, val))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        public abstract bool IsMatch(T item, string value);
        public abstract Option[] GetOptions(T[] items);
        public FilterSerialized ToSerializable(SearcherCacheItem<T>[] items)
        {
            return new FilterSerialized()
            {
                Key = Key,
                Label = Label,
                Options = GetOptions(items),
                ListOrder = ListOrder
            };
        }
        private Option[] GetOptions(SearcherCacheItem<T>[] items)
        {
            return GetOptions(items.Select(i => i.Item).ToArray());
        }
    }

    public class Option
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class FilterSerialized : iSerializable
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public Option[] Options { get; set; }
        public int ListOrder { get; set; }
        public string Default { get; set; }
    }
}

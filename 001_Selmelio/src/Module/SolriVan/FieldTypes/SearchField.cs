/*
 * The core of the searchable field types. A generic base turns candidate items into ranked,
 * size-limited lists of SearchResult. Two subclasses cover plain strings and key-label
 * dictionaries. Subclasses supply the candidates, their display names, relevance scoring and the
 * result shape, and Search combines them. Serialization adds the label of the current value and
 * the column size. A SearchResult carries an id, a name, a relevance and an Info map of extra
 * display entries.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.Search;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    /// <summary>
    /// GetRelevance and ToSearchResult must be safe to call from several threads at once, because
    /// Search runs them in parallel.
    /// </summary>
    public abstract class SearchField<T> : DatastoreItemField, ISearchField
    {
        /// <summary>
        /// Maps a stored value to the text shown for it. Serialization calls it with the field's
        /// current value.
        /// </summary>
        public abstract string GetCurrentValueName(string id);
        public abstract SearchResult ToSearchResult(T item, Relevance relevance);
        public abstract T[] GetItemsToSearch();
        public abstract Relevance GetRelevance(T item, Term term);
        public abstract string GetName(T item);
        public Relevance MinimumRelevance { get; set; } = Relevance.Low;
        public bool AllowSynonyms { get; set; }
        public bool AllowTermModifier { get; set; }
        public bool StripPunctuation { get; set; }
        /// <summary>
        /// Written to the serialized field as "columnSize" and defaults to 12.
        /// </summary>
        public int ColumnSize { get; set; } = 12;
        public int MinimumSearchLength { get; set; } = 1;
        public SearchField(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DomType = "search";
        }
        public override void OnSerializable(Serializable data)
        {
            data.ValueLabel = GetCurrentValueName(Value);
        }
        /// <summary>
        /// Caps both the empty-query list and the ranked results at 300 unless a subclass overrides
        /// it.
        /// </summary>
        public virtual int Limit() => 300;
        public class SearchFieldSerializable : Serializable
        {
            /// <summary>
            /// Fills ColumnSize and ValueLabel when ToSerializable builds the field's output.
            /// </summary>
            public SearchFieldSerializable(SearchField<T> field) : base(field)
            {
                ColumnSize = field.ColumnSize;
                ValueLabel = field.GetCurrentValueName(field.Value);
            }

            [JsonProperty("columnSize")]
            public int ColumnSize { get; set; }
        }
        public SearchResult[] Search(string search)
        {
            // search must not be null, since Trim is called on it directly. Input made only of
            // whitespace counts as empty.
            search = search.Trim();
            if (search.IsEmpty())
            {
                // An empty query skips scoring and lists the first Limit() candidates in source
                // order, each with the default relevance.
                return GetItemsToSearch()
                    .Take(Limit())
                    .Select(i => ToSearchResult(i, default))
                    .ToArray();
            }
            // The Term is built once from the field's settings and shared by every parallel
            // scoring call.
            var term = new Term(search, MinimumSearchLength, StripPunctuation, AllowSynonyms, AllowTermModifier);
            var results = new ConcurrentBag<SearchResult>();
            // Items are scored concurrently, so they land in the bag in no fixed order. Only items
            // at or above MinimumRelevance are kept.
            Parallel.ForEach(GetItemsToSearch(), i => {
                var relevance = GetRelevance(i, term);
                if (relevance >= MinimumRelevance)
                    results.Add(ToSearchResult(i, relevance));
            });
            // Sorting restores a fixed order: highest relevance first, with ties broken by name.
            // The limit comes after sorting, so the best matches are the ones kept.
            return results
                .OrderByDescending(i => i.Relevance)
                .ThenBy(i => i.Name)
                .Take(Limit())
                .ToArray();
        }
        public override Field ToSerializable() => new SearchFieldSerializable(this);
    }
    /// <summary>
    /// One search hit. Info holds extra labeled entries such as status, image HTML or descriptors.
    /// </summary>
    public class SearchResult : iSerializable
    {
        /// <summary>
        /// Adds a "Status" entry of "Enabled" or "Disabled".
        /// </summary>
        public SearchResult(Relevance relevance, int id, string name, bool isEnabled) : this(relevance, id, name)
        {
            Info["Status"] = isEnabled ? "Enabled" : "Disabled";
        }
        public Dictionary<string, string> Info { get; set; } = new();
        public SearchResult(Relevance relevance, int id, string name)
        {
            Relevance = relevance;
            // Numeric ids are stored as text so that every constructor gives Id the same form.
            Id = id.ToString();
            Name = name;
        }
        public SearchResult(Relevance relevance, string id, string name)
        {
            Relevance = relevance;
            Id = id;
            Name = name;
        }
        public Relevance Relevance { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public SearchResult AddImage(string imageUrl)
        {
            // Wraps the URL in an 80-by-80-pixel inline block, scaled to fit and centered. The URL
            // is inserted as given.
            return AddHtml("Image", $"<div style=\"display: inline-block; width: 80px; height: 80px; background-image: url({imageUrl}); background-size: contain; background-repeat: no-repeat; background-position: center center;\"></div>");
        }
        public SearchResult AddHtml(string key, string html)
        {
            // Overwrites any entry with the same key and returns this for chaining.
            Info[key] = html;
            return this;
        }
        public SearchResult AddDescriptor(string property, string value)
        {
            // Empty values are skipped, so a descriptor only appears when it has text.
            if(!value.IsEmpty())
                Info[property] = value;
            return this;
        }
    }
    /// <summary>
    /// For string candidates, each string is its own stored value, display name and search phrase.
    /// </summary>
    public abstract class StringSearchField : SearchField<string>
    {
        public StringSearchField(DatastoreItem datastoreItem, DatastoreField datastoreField) : base(datastoreItem, datastoreField)
        {
        }
        public override string GetCurrentValueName(string value) => value;
        public override string GetName(string item) => item;
        public override Relevance GetRelevance(string item, Term term)
            => term.GetRelevance(new Phrases(item));
        public override SearchResult ToSearchResult(string item, Relevance relevance)
            => new SearchResult(relevance, item, item);
    }
    public abstract class DictionaryStringField : SearchField<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Supplies the key-label pairs, read once per field instance through the lazy Values.
        /// </summary>
        public abstract IDictionary<string, string> GetValues();
        public DictionaryStringField(DatastoreItem datastoreItem, DatastoreField datastoreField) : base(datastoreItem, datastoreField) 
        {
            _Values = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(GetValues);
        }
        private Lazy<IDictionary<string, string>> _Values { get; }

        public IDictionary<string, string> Values => _Values.Value;
        
        /// <summary>
        /// An unknown key gives an empty label.
        /// </summary>
        public override string GetCurrentValueName(string id)
            => Values.TryGetValue(id!, out var result) ? result : string.Empty;

        public override SearchResult ToSearchResult(KeyValuePair<string, string> item, Relevance relevance)
        {
            return new SearchResult(relevance, item.Key, item.Value);
        }
        /// <summary>
        /// Sealed, so subclasses can only supply data through GetValues. Candidates are sorted by
        /// label, which makes the empty-query list alphabetical.
        /// </summary>
        public sealed override KeyValuePair<string, string>[] GetItemsToSearch()
            => Values.OrderBy(i => i.Value).ToArray();
        /// <summary>
        /// Matches on either the key or the label, for example "HF" or "Forced Height" in the
        /// constraints field.
        /// </summary>
        public override Relevance GetRelevance(KeyValuePair<string, string> item, Term term)
            => term.GetRelevance(new Phrases(item.Key, item.Value));
        public override string GetName(KeyValuePair<string, string> item)
            => item.Value;
    }
}

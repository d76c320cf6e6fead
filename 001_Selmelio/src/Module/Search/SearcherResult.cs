/*
 * JSON shape for one searcher's page of results, with its title, key, rendered items, filter and
 * sorter options, and timings in seconds.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Search
{
    public class SearcherResult : iSerializable
    {
        [JsonIgnore] public Term Term { get; set; }
        /// <summary>
        /// Term must be set before serializing, since the JSON term value is read from it.
        /// </summary>
        [JsonProperty("term")] public string TermValue => this.Term.Value;
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("count")] public int Count { get; set; }
        [JsonProperty("pagenumber")] public int PageNumber { get; set; }
        [JsonProperty("items")] public SearcherResultItem[] Items { get; set; }
        [JsonProperty("searcherkey")] public string SearcherKey { get; set; }
        [JsonProperty("filters")] public FilterSerialized[] Filters { get; set; }
        [JsonProperty("sorters")] public SorterSerialized[] Sorters { get; set; }
        [JsonProperty("filterTime")] public double? FilterTime { get; set; }
        [JsonProperty("sortTime")] public double? SortTime { get; set; }
    }
}

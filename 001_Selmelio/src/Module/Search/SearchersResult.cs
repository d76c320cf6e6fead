/*
 * JSON shape for a combined search over several searchers, with overall counts, paging, merged
 * items, options, per-searcher results and timing strings.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.Search
{
    public class SearchersResult : iSerializable
    {
        [JsonIgnore] public Term Term { get; set; }
        [JsonProperty("term")] public string TermValue => this.Term.Value;
        [JsonProperty("count")] public int Count { get; set; }
        [JsonProperty("bestrelevance")] public RelevanceScore BestRelevance { get; set; }
        [JsonProperty("page")] public int PageNumber { get; set; }
        [JsonProperty("perpage")] public int PerPage { get; set; }
        [JsonProperty("pagecount")] public int PageCount => PageCountGetter();
        [JsonProperty("items")] public string[] Items { get; set; }

        [JsonProperty("filters")] public FilterSerialized[] Filters { get; set; }
        [JsonProperty("sorters")] public SorterSerialized[] Sorters { get; set; }


        [JsonProperty("searchers")] public SearcherResult[] Searchers { get; set; }
        [JsonProperty("searcherTimes")] public Dictionary<string, string> SearcherTimes { get; set; }

        /// <summary>
        /// Page count comes from Count, not from Items. Null Items gives 0 and a zero Count gives
        /// 1; otherwise Count is divided by PerPage and rounded up, so 25 items at 10 per page give
        /// 3.
        /// </summary>
        private int PageCountGetter()
        {
            if (this.Items == null) { return 0; }
            double itemCount = Converters.ToDouble(Count);
            if (itemCount == 0) { return 1; }
            double perPage = Converters.ToDouble(PerPage);
            var result = global::System.Math.Ceiling(itemCount / perPage);
            return result.ToInteger();
        }
    }
}

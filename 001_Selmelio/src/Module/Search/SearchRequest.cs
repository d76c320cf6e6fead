/*
 * Parses the raw parts of a search request into a term, page number, page size, filter map,
 * optional sorter and extra variables. Bad filter or variable input is swallowed and replaced with
 * an empty dictionary.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Selmelio.Core;

namespace Selmelio.Module.Search
{
    public class SearchRequestData
    {
        public Dictionary<string, string> Filters { get; set; }
        public string Sorter { get; set; }
    }
    public class SearchRequest
    {
        /// <summary>
        /// A fixed base64 value that is treated the same as missing filter data.
        /// </summary>
        private const string EncodedNull = "bnVsbA==";

        public SearchRequest(Term term, int pageNumber, string encodedFilterData, string varsJson, int perPage)
        {
            this.Term = term;
            this.PageNumber = pageNumber;
            this.PerPage = perPage;

            if (encodedFilterData.IsEmpty() || encodedFilterData == EncodedNull) { this.Filters = new Dictionary<string, string>(); }
            else
            {
                try
                {
                    // Filter data arrives as base64 text holding JSON for SearchRequestData; a
                    // decode or parse failure, or JSON that yields no object, lands in the catch
                    // and leaves Sorter null.
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<SearchRequestData>(encodedFilterData.FromBase64());
                    this.Filters = data.Filters;
                    this.Sorter = data.Sorter;
                }
                catch { this.Filters = new Dictionary<string, string>(); }
            }

            if (varsJson.IsEmpty()) { this.Vars = new Dictionary<string, string>(); }
            else
            {
                try
                {
                    // JSON null deserializes to a null dictionary here, which ContainsFilters
                    // tolerates.
                    this.Vars = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(varsJson);
                }
                catch { this.Vars = new Dictionary<string, string>(); }
            }
        }

        public Term Term { get; }
        public int PageNumber { get; }
        public Dictionary<string, string> Filters { get; }
        internal string Sorter { get; }
        public Dictionary<string, string> Vars { get; }

        public int PerPage { get; set; }

        /// <summary>
        /// True when either filters or extra variables are present, so variables alone count as
        /// filtering.
        /// </summary>
        public bool ContainsFilters()
        {
            return (this.Filters?.Any() ?? false) || (this.Vars?.Any() ?? false);
        }
    }
}

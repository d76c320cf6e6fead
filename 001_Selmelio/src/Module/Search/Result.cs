/*
 * JSON shape for a search result, with the term, total count, page count and rendered item strings
 * under lowercase property names.
 */
using Selmelio.Core;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;

namespace Selmelio.Module.Search
{
    public class Result : iSerializable
    {
        [JsonProperty("term")]
        public string Term { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("pagecount")]
        public int PageCount { get; set; }

        [JsonProperty("items")]
        public List<string> Items { get; set; }
    }
}

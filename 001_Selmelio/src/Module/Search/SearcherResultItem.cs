/*
 * One rendered hit sent to the client, with its relevance and HTML; the date is kept out of the
 * JSON.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Search
{
    public class SearcherResultItem : iSerializable
    {
        [JsonProperty("relevance")] public RelevanceScore Relevance { get; set; }
        [JsonProperty("html")] public string Html { get; set; }
        [JsonIgnore] public DateTime Date { get; set; }
    }
}

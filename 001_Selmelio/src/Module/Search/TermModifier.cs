/*
 * Stores one search-term rewrite rule: the item's Name is the Source text, and the "target" field
 * holds its replacement. The Model lower-cases both values, so rules created through it are saved
 * in lower case.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Search
{
    public class TermModifier : OfItem
    {
        public new const string Spid = "search-term-modifiers";

        public TermModifier(DatastoreItem datastoreItem) : base(datastoreItem) { }

        public string Source { get { return Name; } }
        public string Target { get { return base.Data.Get("target"); } }

        public class Model : OfItemData<TermModifier>
        {
            /// <summary>
            /// Source is written to "name", which is what TermModifier.Source reads back.
            /// </summary>
            public Model(string source, string target) { Source = source.ToLower(); Target = target.ToLower(); }
            [JsonProperty("name")] public string Source { get; set; }
            [JsonProperty("target")] public string Target { get; set; }
        }
    }
}

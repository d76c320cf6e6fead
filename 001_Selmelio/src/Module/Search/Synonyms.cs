/*
 * Stores synonym pairs as datastore items and expands a search word into related forms. Get
 * returns plural and possessive variants when pluralizing is enabled, then the synonyms recorded
 * for the word as a base word, then the base words recorded for it as a synonym, so lookups work
 * in both directions. Model lowercases both words when a pair is created.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Linq;
using static Selmelio.Core.StringExtensions;
using static Selmelio.Database.Collections.OfItems<Selmelio.Module.Search.Synonym>;
using static Selmelio.Module.Search.APIExtensions;
using Newtonsoft.Json;

namespace Selmelio.Module.Search
{
    public class Synonym : Sitepages.CMS.OfItem
    {
        public const string Spid = "search-synonyms";
        public Synonym(DatastoreItem datastoreItem) : base(datastoreItem)
        {
        }
                
        public string Value
        {
            get
            {
                return Data.Get("synonym");
            }
        }

        /// <summary>
        /// The base word is stored under the "name" key, which is why the lookups and Get read it
        /// back through Name.
        /// </summary>
        public class Model : OfItemData<Synonym>
        {
            public Model(string baseWord, string synonym)
            {
                BaseWord = baseWord.ToLower();
                Value = synonym.ToLower();
            }
            [JsonProperty("name")]
            public string BaseWord { get; set; }
            [JsonProperty("synonym")]
            public string Value { get; set; }
        }

    }

    public class Synonyms : OfItems<Synonym, Synonym.Model>
    {
        public Synonyms(API api) : base(api.WEBSITE, Synonym.Spid)
        {
            // Two lookups over the same items let Get match a word either as a base word or as a
            // synonym without scanning all entries.
            ByBaseWord = Lookups.CreateGroup(s => s.Name);
            ByValue = Lookups.CreateGroup(s => s.Value);
        }

        private OfItemsLookupGroup<string> ByBaseWord { get; }
        private OfItemsLookupGroup<string> ByValue { get; }
        public override Synonym CreateInstance(DatastoreItem datastoreItem)
        {
            return new Synonym(datastoreItem);
        }

        /// <summary>
        /// For "berry" with pluralizing on, this starts with "berries" and "berry's", then adds any
        /// recorded synonyms; duplicates are not removed.
        /// </summary>
        public string[] Get(string word)
        {
            var results = GetPluralsFor(word).ToList();
            if (((IItemsLookupGroup<Synonym, string>)ByBaseWord).TryGetValue(word, out Synonym[] arr))
            {
                results.AddRange(arr.Select(s => s.Value));
            }
            if (((IItemsLookupGroup<Synonym, string>)ByValue).TryGetValue(word, out arr))
            {
                results.AddRange(arr.Select(s => s.Name));
            }
            return results.ToArray();
        }

        /// <summary>
        /// Suffix rules are case-insensitive, and the possessive rule applies on top of the plural
        /// rule; for example, "parties" yields "part", "party" and "parties's".
        /// </summary>
        private string[] GetPluralsFor(string word)
        {
            if(!WEBSITE.SearchAPI().Settings.IsPluralizingEnabled)
            {
                return new string[0];
            }
            var outList = new List<string>();
            if (word.EndsWith("ies", StringComparison.OrdinalIgnoreCase))
            {
                outList.Add(word.StripTrailing("ies"));
                outList.Add(word.StripTrailing("ies") + "y");
            }
            else if (word.EndsWith("y", StringComparison.OrdinalIgnoreCase))
            {
                outList.Add(word.StripTrailing("y") + "ies");
            }
            else if (word.EndsWith("ses", StringComparison.OrdinalIgnoreCase))
            {
                outList.Add(word.StripTrailing("es"));

            }
            else if (word.EndsWith("s", StringComparison.OrdinalIgnoreCase))
            {
                outList.Add(word.StripTrailing("s"));
            }
            if (word.EndsWith("'s", StringComparison.OrdinalIgnoreCase))
            {
                outList.Add(word.StripTrailing("'s") + "s");
            }
            else
            {
                outList.Add(word + "'s");
            }
            return outList.ToArray();
        }

        /// <summary>
        /// Scans every stored pair, comparing both words with IsSameAs.
        /// </summary>
        internal bool Exists(string baseWord, string synonym)
        {
            return All.Values.Any(s => s.Name.IsSameAs(baseWord) && s.Value.IsSameAs(synonym));
        }
    }
}

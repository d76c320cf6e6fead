/*
 * Static lookup tables of Canadian provinces and US states, each a Province keyed by its code.
 * Canadian entries are listed in code with their tax rates. US entries are loaded lazily from an
 * embedded JSON resource. All merges both sets by code, and ByCountry groups them under "CA" and
 * "US". Conversion helpers map names and legacy codes to current codes, and an HTML select is
 * built from the Ordered list.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Selmelio.Core;
using System.Reflection;

namespace Selmelio.Sitepages.CMS {
    public static class Provinces {

        public const string CanadaCountryCode = "CA";

        /// <summary>
        /// First treats the input as a code, then searches by name with IsSameAs. It returns an
        /// empty string, not null, when neither matches.
        /// </summary>
        public static string ToProvinceCode(this string countryName) {
            Province province;
            // The key lookup uses the dictionary's default comparer, so a code in the wrong letter
            // case falls through to the slower search by name.
            if (All.TryGetValue(countryName, out province)) {
                return province.Code;
            }
            province = All.Values.FirstOrDefault(i => i.Name.IsSameAs(countryName));
            return province != null ? province.Code : string.Empty;
        }

        private static System.Lazy<ConcurrentDictionary<string, Province>> _All = new System.Lazy<ConcurrentDictionary<string, Province>>(AllGetter);
        public static ConcurrentDictionary<string, Province> All {
            get {
                return _All.Value;
            }
        }
        /// <summary>
        /// Canadian entries are added first and TryAdd keeps the first value, so a code present in
        /// both sets resolves to the Canadian province.
        /// </summary>
        private static ConcurrentDictionary<string, Province> AllGetter() {
            var all = new ConcurrentDictionary<string, Province>();
            foreach (var item in Canadian.Values.ToArray()) {
                all.TryAdd(item.Code, item);
            }
            foreach (var item in American.Values.ToArray()) {
                all.TryAdd(item.Code, item);
            }
            return all;
        }

        private static System.Lazy<ConcurrentDictionary<string, ConcurrentDictionary<string, Province>>> _ByCountry = new System.Lazy<ConcurrentDictionary<string, ConcurrentDictionary<string, Province>>>(ByCountryGetter);
        public static ConcurrentDictionary<string, ConcurrentDictionary<string, Province>> ByCountry {
            get {
                return _ByCountry.Value;
            }
        }
        /// <summary>
        /// Both entries point at the existing Canadian and American dictionaries. Reading "US" here
        /// triggers the lazy state load.
        /// </summary>
        private static ConcurrentDictionary<string, ConcurrentDictionary<string, Province>> ByCountryGetter() {
            return new ConcurrentDictionary<string, ConcurrentDictionary<string, Province>>(new Dictionary<string, ConcurrentDictionary<string, Province>>
                {
                    { CanadaCountryCode, Canadian },
                    { "US", American }
                });
        }

        /// <summary>
        /// Maps alternate Canadian codes to the codes used as keys in Canadian, for example "PEI"
        /// to "PE".
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> CanadianCodeConverters = new ConcurrentDictionary<string, string>(new Dictionary<string, string> {
            { "NF", "NL" },
            { "PEI", "PE" },
            { "YK", "YT" },
            { "NWT", "NT" }
        });

        /// <summary>
        /// Reports whether the code had a replacement. When it did not, fixedCode is null rather
        /// than the input.
        /// </summary>
        public static bool FixProvinceCode(string code, out string fixedCode) {
            return CanadianCodeConverters.TryGetValue(code, out fixedCode);
        }

        /// <summary>
        /// Returns the replacement when one exists, otherwise the input as given. Lookup is exact,
        /// so callers normalize case first, as ToProvince does.
        /// </summary>
        public static string FixProvinceCode(string code) {
            string fixedCode;
            return CanadianCodeConverters.TryGetValue(code, out fixedCode) ? fixedCode : code;
        }

        /// <summary>
        /// The Canadian Provinces
        /// </summary>
        public static readonly ConcurrentDictionary<string, Province> Canadian = new ConcurrentDictionary<string, Province>(new Dictionary<string, Province> {
            {"AB", new Province("AB", "Alberta", CanadaCountryCode, 0.05, "GST")},

            {"BC", new Province("BC", "British Columbia", CanadaCountryCode, 0.05, "GST").WithTax(0.07, "PST")},

            {"MB", new Province("MB", "Manitoba", CanadaCountryCode, 0.05, "GST").WithTax(0.07, "PST")},

            {"NB", new Province("NB", "New Brunswick", CanadaCountryCode, 0.15, "HST")},

            {"NL", new Province("NL", "Newfoundland and Labrador", CanadaCountryCode, 0.15, "HST")},

            {"NT", new Province("NT", "Northwest Territories", CanadaCountryCode, 0.05, "GST")},

            {"NS", new Province("NS", "Nova Scotia", CanadaCountryCode, 0.15, "HST")},

            {"NU", new Province("NU", "Nunavut", CanadaCountryCode, 0.05, "GST")},

            {"ON", new Province("ON", "Ontario", CanadaCountryCode, 0.13, "HST")},

            {"PE", new Province("PE", "Prince Edward Island", CanadaCountryCode, 0.15, "HST")},

            {"QC", new Province("QC", "Québec", CanadaCountryCode, 0.05, "GST").WithTax(0.09975, "QST")},

            {"SK", new Province("SK", "Saskatchewan", CanadaCountryCode, 0.05, "GST").WithTax(0.06, "PST")},

            {"YT", new Province("YT", "Yukon", CanadaCountryCode, 0.05, "GST")},
        });

        /// <summary>
        /// Shape of one entry in the embedded states JSON, read through the lowercase "name" and
        /// "code" properties.
        /// </summary>
        internal class State {
            [JsonProperty("name")]
            public string Name {
                get;
                set;
            }
            [JsonProperty("code")]
            public string Code {
                get;
                set;
            }
        }

        private const string DefinitionsPath = "Selmelio.Resources.Templates.states.json";
        private const string MappedDefinitionsPath = "/engine/templates/states.json";

        /// <summary>
        /// Returns false with states set to null when deserialization throws, and AmericanGetter
        /// then yields an empty set.
        /// </summary>
        private static bool GetStates(out State[] states) {
            var text = Assembly.GetExecutingAssembly().TextResource(DefinitionsPath);
            try {
                states = JsonConvert.DeserializeObject<State[]>(text);
                return true;
            }
            catch {
                states = null;
                return false;
            }
        }

        private static System.Lazy<ConcurrentDictionary<string, Province>> _American = new System.Lazy<ConcurrentDictionary<string, Province>>(AmericanGetter);
        public static ConcurrentDictionary<string, Province> American {
            get {
                return _American.Value;
            }
        }
        /// <summary>
        /// Each state becomes a Province with country "US" and no tax values. A repeated code in
        /// the JSON overwrites the earlier entry.
        /// </summary>
        private static ConcurrentDictionary<string, Province> AmericanGetter() {
            var all = new ConcurrentDictionary<string, Province>();
            State[] states;
            if (!GetStates(out states)) {
                return all;
            }
            foreach (var state in states) {
                all[state.Code] = new Province(state.Code, state.Name, "US");
            }
            return all;
        }

        /// <summary>
        /// Normalizes before lookup: " pei " is trimmed to "pei", uppercased to "PEI", converted to
        /// "PE", and resolves to Prince Edward Island. Empty input and unknown codes give null.
        /// </summary>
        public static Province ToProvince(string provinceCode) {
            if (provinceCode.IsEmpty()) {
                return null;
            }
            provinceCode = FixProvinceCode(provinceCode.Trim().ToUpperInvariant());
            return All.ContainsKey(provinceCode) ? All.Get(provinceCode) : null;
        }

        public static Province Ontario { get { return Canadian["ON"]; } }

        private static System.Lazy<List<Province>> _Ordered { get; } = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(OrderedGetter);
        public static List<Province> Ordered {
            get { return _Ordered.Value; }
        }
        /// <summary>
        /// Sorted within each country only, so every Canadian province comes before every US state,
        /// rather than one alphabetical list.
        /// </summary>
        private static List<Province> OrderedGetter() {
            var list = new List<Province>();
            list.AddRange(Canadian.Values.OrderBy(p => p.Name));
            list.AddRange(American.Values.OrderBy(p => p.Name));
            return list;
        }

        public static string ToHtmlSelect() {
            return ToHtmlSelect(new Dictionary<string, string>(), Ordered).ToString();
        }
        /// <summary>
        /// Renders attributes as key="value" pairs, then a blank placeholder option, then one
        /// option per province. With no attributes the result starts "&lt;select &gt;&lt;option
        /// value=\"\"&gt;Province/State&lt;/option&gt;".
        /// </summary>
        public static StringBuilder ToHtmlSelect(Dictionary<string, string> attributes, IEnumerable<Province> provinces) {
            var attr = new StringBuilder();
            foreach (var pair in attributes) {
                attr.Append(pair.Key + "=\"" + pair.Value + "\" ");
            }
            var sb = new StringBuilder("<select ").Append(attr).Append("><option value=\"\">Province/State</option>");
            foreach (var item in provinces) {
                sb.Append(item.ToHtmlSelectOption());
            }
            return sb.Append("</select>");
        }

    }
}

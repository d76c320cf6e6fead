/*
 * Exposes integer column sizes stored on an item's record under prefixed keys, with per-size
 * defaults from a Properties object. The values are rendered as Foundation or Bootstrap class
 * strings, as CSS width rules wrapped in the website's media queries, or as editor fields. Reads
 * go through Data and writes through the item's DatastoreItem, always with Prefix plus a fixed
 * key. Format is static, so changing it switches the output of every instance at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module.SolriVan;
using FieldTypes = Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Module.Pages3;

namespace Selmelio.Sitepages.CMS {
    public class OfDatastoreItemColumnSizes : iStringable {

        /// <summary>
        /// Static and shared: setting it on one path changes ToString output for every column-size
        /// object in the process.
        /// </summary>
        public static Formats Format { get; set; } = Formats.Foundation;
        public enum Formats {
            Foundation,
            Bootstrap
        }

        public class Properties {

            /// <summary>
            /// Applies only when a Properties object is passed in directly; the string constructor
            /// replaces it with its own prefix.
            /// </summary>
            public string Prefix { get; set; } = "columnsizes_";
            public int DefaultSmall { get; set; }
            public int DefaultMedium { get; set; }
            public int DefaultLarge { get; set; }

        }

        private Properties P { get; }
        public OfDatastoreItemColumnSizes(OfItem item, Properties properties) {
            Item = item;
            P = properties;
        }
        /// <summary>
        /// The defaults are left at zero when this constructor is used.
        /// </summary>
        public OfDatastoreItemColumnSizes(OfItem item, string prefix) : this (item, new Properties { Prefix = prefix} ) { }

        public OfItem Item { get; }

        public string Prefix => P.Prefix;

        public Record Data => Item.Data;

        public int Get(string key) {
            return Data.Get<int>(Prefix + key);
        }

        private void Update(string key, int value) {
            Item.DatastoreItem.Update(Prefix + key, value);
        }

        public virtual int Small {
            // The stored value goes through OrDefault with the matching default from Properties;
            // the three medium sub-sizes all share DefaultMedium.
            get { return Get("small").OrDefault (P.DefaultSmall); }
            set { Update("small", value); }
        }
        public virtual int Medium {
            get { return Get("medium").OrDefault (P.DefaultMedium); }
            set { Update("medium", value); }
        }
        public virtual int MediumSmall {
            get { return Get("mediumsmall").OrDefault (P.DefaultMedium); }
            set { Update("mediumsmall", value); }
        }
        public virtual int MediumMedium {
            get { return Get("mediummedium").OrDefault (P.DefaultMedium); }
            set { Update("mediummedium", value); }
        }
        public virtual int MediumLarge {
            get { return Get("mediumlarge").OrDefault (P.DefaultMedium); }
            set { Update("mediumlarge", value); }
        }
        public virtual int Large {
            get { return Get("large").OrDefault (P.DefaultLarge); }
            set { Update("large", value); }
        }

        public override string ToString() {

            switch (Format) {
                case Formats.Foundation:
                    return ToStringAsFoundation();
                case Formats.Bootstrap:
                    return ToStringAsBootstrap();
                default:
                    return ToStringAsFoundation();
            }

        }

        /// <summary>
        /// Every positive size adds a class with a leading space, for example Small 12 and Medium 6
        /// give " small-12 medium-6".
        /// </summary>
        private string ToStringAsFoundation() {

            var result = new StringBuilder();

            if (Small > 0) result.Append(" small-" + Small);
            if (Medium > 0) result.Append(" medium-" + Medium);
            if (MediumSmall > 0) result.Append(" medium-small-" + MediumSmall);
            if (MediumMedium > 0) result.Append(" medium-medium-" + MediumMedium);
            if (MediumLarge > 0) result.Append(" medium-large-" + MediumLarge);
            if (Large > 0) result.Append(" large-" + Large);

            return result.ToString();

        }

        private string ToStringAsBootstrap() {

            var result = new StringBuilder();

            // Small sets both the xs and sm classes to the same number, so Small 6 gives "
            // col-xs-6 col-sm-6"; the medium sub-sizes are not rendered in this format.
            if (Small > 0) result.Append(" col-xs-" + Small + " col-sm-" + Small);
            if (Medium > 0) result.Append(" col-md-" + Medium);
            if (Large > 0) result.Append(" col-lg-" + Large);

            return result.ToString();

        }

        /// <summary>
        /// Each positive main size becomes a width of size/12*100 percent, rounded to five decimals
        /// and printed with a dot, then wrapped by that screen's media query; Medium 4 gives
        /// "selector{width:33.33333%;}" and Small 6 gives 50%. Output follows the order small,
        /// medium, large.
        /// </summary>
        public string ToCss(string selector) {

            var result = new StringBuilder();

            if (Small > 0) result.Append (Item.WEBSITE.PagesAPI().MediaQueries.Small.ToCss (selector + "{width:" + Math.Round(Small.ToDouble() / 12 * 100, 5).ToString(CultureInfo.InvariantCulture) + "%;}"));
            if (Medium > 0) result.Append (Item.WEBSITE.PagesAPI().MediaQueries.Medium.ToCss (selector + "{width:" + Math.Round(Medium.ToDouble() / 12 * 100, 5).ToString(CultureInfo.InvariantCulture) + "%;}"));
            if (Large > 0) result.Append (Item.WEBSITE.PagesAPI().MediaQueries.Large.ToCss (selector + "{width:" + Math.Round(Large.ToDouble() / 12 * 100, 5).ToString(CultureInfo.InvariantCulture) + "%;}"));

            return result.ToString();

        }

        /// <summary>
        /// Checks the three main getter values only; the medium sub-sizes are not considered.
        /// </summary>
        public bool IsEmpty() {
            return Small == 0 && Medium == 0 && Large == 0;
        }

        /// <summary>
        /// Prefixes every key and writes them all in one update, so callers pass the unprefixed
        /// keys returned by ToDict.
        /// </summary>
        public void Update(Dictionary<string, string> data) {

            var realData = new Dictionary<string, string>();

            foreach (var key in data.Keys) {
                var realKey = Prefix + key;
                realData[realKey] = data[key];
            }

            Item.DatastoreItem.Update(realData);

        }

        public Dictionary<string, string> ToDict() {
            var result = new Dictionary<string, string>();
            result["small"] = Small.ToString();
            result["medium"] = Medium.ToString();
            result["large"] = Large.ToString();
            return result;
        }

        /// <summary>
        /// Adds editors for small, medium and large, tied to this item's spid and id and using the
        /// same prefixed keys the getters read; the medium sub-sizes get no editor here.
        /// </summary>
        public void AddTo(EditorTab editorTab) {
            editorTab.AddFields (Item.DatastoreItem.Spid, Item.Id,
                FieldTypes.ColumnSize.ToModel (Prefix + "small", "Size for Small Screens"),
                FieldTypes.ColumnSize.ToModel (Prefix + "medium", "Size for Medium Screens"),
                FieldTypes.ColumnSize.ToModel (Prefix + "large", "Size for Large Screens")
            );
        }

    }
}

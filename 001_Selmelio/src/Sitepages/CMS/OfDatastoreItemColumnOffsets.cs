/*
 * Exposes a set of integer column offsets, stored on an item's record under prefixed keys, and
 * renders them as grid class strings. Reads go through Data and writes through the item's
 * DatastoreItem, both using Prefix plus a fixed key. Format picks Foundation or Bootstrap output
 * per instance and starts as Foundation, the first enum member.
 */
using System.Collections.Generic;
using System.Text;

using Selmelio.Core;
using Selmelio.Database;

namespace Selmelio.Sitepages.CMS {
    public class OfDatastoreItemColumnOffsets {

        public Formats Format { get; set; }
        public enum Formats {
            Foundation,
            Bootstrap
        }

        public OfDatastoreItemColumnOffsets(OfItem item, string prefix) {
            Item =         item;
            Prefix =       prefix;
        }

        public OfItem Item { get; }

        /// <summary>
        /// The constructor always assigns this, so the empty initializer never survives; with a
        /// null prefix the keys are just "small", "medium" and so on.
        /// </summary>
        public string Prefix { get; } = "";

        public Record Data => Item.Data;

        /// <summary>
        /// Reads the prefixed key, for example prefix "offset_" and key "small" give
        /// "offset_small".
        /// </summary>
        public int Get(string key) {
            return Data.Get<int>(Prefix + key);
        }

        private void Update(string key, int value) {
            Item.DatastoreItem.Update(Prefix + key, value);
        }

        public virtual int Small {
            get { return Get("small"); }
            set { Update("small", value); }
        }
        public virtual int Medium {
            get { return Get("medium"); }
            set { Update("medium", value); }
        }
        public virtual int MediumSmall {
            get { return Get("mediumsmall"); }
            set { Update("mediumsmall", value); }
        }
        public virtual int MediumMedium {
            get { return Get("mediummedium"); }
            set { Update("mediummedium", value); }
        }
        public virtual int MediumLarge {
            get { return Get("mediumlarge"); }
            set { Update("mediumlarge", value); }
        }
        public virtual int Large {
            get { return Get("large"); }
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
        /// Each positive value adds a class with a leading space, for example Small 2 and Large 4
        /// give " small-2 large-4"; zero or negative values add nothing.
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

        /// <summary>
        /// Only Small, Medium and Large are used here, so the three medium sub-values never appear
        /// in Bootstrap output; Small 1 and Medium 3 give " col-xs-offset-1 col-sm-offset-1
        /// col-md-offset-3".
        /// </summary>
        private string ToStringAsBootstrap() {

            var result = new StringBuilder();

            // Small also sets a col-sm offset of the same number alongside the xs offset.
            if (Small > 0) result.Append(" col-xs-offset-" + Small + " col-sm-offset-" + Small);
            if (Medium > 0) result.Append(" col-md-offset-" + Medium);
            if (Large > 0) result.Append(" col-lg-offset-" + Large);

            return result.ToString();

        }

        /// <summary>
        /// Looks at the three main values only; an item with only medium sub-values set counts as
        /// empty.
        /// </summary>
        public bool IsEmpty() {
            return Small == 0 && Medium == 0 && Large == 0;
        }

        /// <summary>
        /// Adds Prefix to every key and writes all of them in a single update call, so callers pass
        /// the unprefixed keys used by ToDict.
        /// </summary>
        public void Update(Dictionary<string, string> data) {

            var realData = new Dictionary<string, string>();

            foreach (var key in data.Keys) {
                realData[Prefix + key] = data[key];
            }

            Item.DatastoreItem.Update(realData);

        }

        /// <summary>
        /// Returns unprefixed keys for the three main values only, in the same form
        /// Update(Dictionary) expects.
        /// </summary>
        public Dictionary<string, string> ToDict() {
            var result = new Dictionary<string, string>();
            result["small"] = Small.ToString();
            result["medium"] = Medium.ToString();
            result["large"] = Large.ToString();
            return result;
        }

    }
}

/*
 * Dropdown of fixed height ratios for responsive blocks; the stored value is a percentage string,
 * and the label describes it to editors.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

using System.Collections.Generic;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("height-ratio", "Height Ratio")]
    public class HeightRatio : DictionaryStringField
    {
        public HeightRatio(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.StringDropDown;
        }

        /// <summary>
        /// Each key is height as a percent of width, e.g. 16:9 gives 9/16 = 56.25%, and Square
        /// gives 100%.
        /// </summary>
        public override IDictionary<string, string> GetValues() =>
            new Dictionary<string, string>
            {
                { "12%", "Responsive & Super Short (12%)" },
                { "25%", "Responsive & Short (25%)" },
                { "50%", "Responsive & Medium (50%)" },
                { "56.25%", "Responsive & 16:9 (56.25%)" },
                { "75%", "Responsive & Tall (75%)" },
                { "100%", "Responsive & Square (100%)" }
            };
    }
}

/*
 * Dropdown for an HTML link target attribute with two fixed choices. "_self" is labelled default,
 * and "_blank" opens a new window or tab. The keys are the attribute values and the labels are
 * what editors see.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("target", "Target Attribute")]
    public class Target : DictionaryStringField
    {
        public Target(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.StringDropDown;
        }

        public override IDictionary<string, string> GetValues()
        {
            return new Dictionary<string, string>
            {
                { "_self", "default" },
                { "_blank", "New Window/Tab" }
            };
        }
    }
}

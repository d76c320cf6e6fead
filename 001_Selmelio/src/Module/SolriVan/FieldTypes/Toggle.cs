/*
 * A two-option toggle field whose option labels come from a comma-separated list and whose value
 * is stored as an integer string.
 */
using System.Collections.Generic;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Do;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "Toggle: 2 Options")]
    public class Toggle : DatastoreItemField
    {
        public const string TYPE = "toggle";

        public Toggle(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = Selmelio.Module.Do.InputFieldTypes.Toggle;
        }

        public override void AddOptions()
        {
            Dictionary<string, string> values0 = new Dictionary<string, string>();
            Dictionary<string, string> values1 = new Dictionary<string, string>();

            // The value On,Off gives 1=On and 0=Off. On alone gives 1=On and an empty set for 0.
            // An empty value falls back to Enabled and Disabled.
            string[] options = this.OptionsValue.Split(',');

            if (this.OptionsValue.IsEmpty() || options.Length == 0)
            {
                values1["1"] = "Enabled";
                values0["0"] = "Disabled";
            }
            else
            {
                values1["1"] = options[0];
                
                if (options.Length > 1)
                {
                    values0["0"] = options[1];
                }
            }

            // The 1 option is always added first and the 0 option second, even when the second is
            // empty.
            this.LegacyOptions.Add(values1);
            this.LegacyOptions.Add(values0);
        }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            // Normalizes the posted value through ToInteger before the base update.
            request.FinalValue = request.RequestedValue.ToInteger().ToString();
            return base.Update(request, out errorMessage);
        }
    }
}

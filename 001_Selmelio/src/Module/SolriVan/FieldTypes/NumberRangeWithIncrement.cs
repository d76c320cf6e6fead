/*
 * Number field for a range with a step, shown as a number input with increment buttons. On update,
 * single values are normalized through double conversion, and comma-separated values are passed on
 * as they are.
 */
using Selmelio.Module.Do;
using Selmelio.Core;

using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("number-range-with-increment", "Number Selector: min - max (with inc)")]
    public class NumberRangeWithIncrement : DatastoreItemField
    {
        public NumberRangeWithIncrement(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DomType = "number";
            this.DoType = InputFieldTypes.StringIncrementDecrement;  
        }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            var stringValue = request.RequestedValue;

            // Only a value without a comma is converted, e.g. "05" becomes "5"; otherwise
            // FinalValue is left as the request had it.
            if (stringValue.Contains(",") == false)
            {
                request.FinalValue = Converters.ToDouble(request.RequestedValue).ToString();
            }

            return base.Update(request, out errorMessage);
        }
    }
}

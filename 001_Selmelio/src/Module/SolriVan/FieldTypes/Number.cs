/*
 * Plain number field shown as a number input with increment and decrement buttons; unlike
 * NumberRangeWithIncrement, it does no conversion of its own on update.
 */
using Selmelio.Module.Do;
using Selmelio.Core;

using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "Number Selector: 0 - Limit")]
    public class Number : DatastoreItemField
    {
        public const string TYPE = "number";

        public Number(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DomType = TYPE;
            this.DoType = InputFieldTypes.StringIncrementDecrement;
        }
    }
}

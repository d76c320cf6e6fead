/*
 * A pick-from-existing selector of image constraint codes. The fixed code-to-label map is built
 * once per field instance through DictionaryStringField's lazy Values, and it can be searched by
 * code or by label.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("constraints", "Image Constraints Selector")]
    public class Constraints : DictionaryStringField
    {
        public Constraints(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DoType = InputFieldTypes.PickFromExisting;
        }
        /// <summary>
        /// Builds a new dictionary on each call. The key is the stored value and the label is the
        /// text the user sees.
        /// </summary>
        public override IDictionary<string, string> GetValues()
        {
            var result = new Dictionary<string, string>();
            result.Add("W", "Maximum Width");
            result.Add("WF", "Forced Width");
            result.Add("H", "Maximum Height");
            result.Add("HF", "Forced Height");
            result.Add("F", "Forced Height & Width");
            return result;
        }
    }
}

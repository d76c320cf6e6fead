/*
 * Registers a code field with no editor mode, built by ToModel under NAME, whose editor also has
 * bracket matching turned off.
 */
using System;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "Code: Mixed")]
    public class Mixed : Code
    {
        public const string NAME = "code-mixed";

        /// <summary>
        /// Passing null leaves the mode out of the serialized editor options entirely.
        /// </summary>
        public Mixed(DatastoreItem item, DatastoreField field) : base(item, field, null) 
        {
            this.CodeOptions.MatchBrackets = false;
        }

        public static DatastoreField.Model ToModel(string name, string label = "Code (Mixed)", string description = null)
        {
            return new DatastoreField.Model()
            {
                Name = name,
                Label = label,
                Type = NAME,
                Description = description,
            };
        }
    }

}

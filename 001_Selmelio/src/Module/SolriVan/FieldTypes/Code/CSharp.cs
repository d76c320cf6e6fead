/*
 * Registers the C# code field type, a Code field whose editor mode is text/x-csharp; decoding and
 * saving of the value are left to Code.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "Code: C#")]
    public class CSharp : Code
    {
        public const string NAME = "code-csharp";

        public CSharp(DatastoreItem item, DatastoreField field) : base(item, field, "text/x-csharp") { }

        /// <summary>
        /// Builds the field definition that declares a field of this type by its NAME; the
        /// description stays null unless one is passed.
        /// </summary>
        public static DatastoreField.Model ToModel(string name, string label = "C# Code", string description = null)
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

/*
 * Dropdown that lets a datastore field pick its own field type from every type known to the
 * ArgyleFox API. Because changing this value changes how the item's editor is built, each update
 * also asks for the editor to be refreshed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Selmelio.Core;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("fieldtype", "This Field Type Selector")]
    public class FieldType : DictionaryStringField
    {
        public FieldType(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.StringDropDown;
        }

        public override IDictionary<string, string> GetValues()
        {
            // Keys are the type string from each class's FieldType attribute, or the full class
            // name when the attribute is missing; labels are the type's label followed by the
            // class name in parentheses, e.g. "... (CssColor)".
            var data = APIExtensions.ArgyleFoxAPI(WEBSITE).FieldTypes.All.Values.OrderBy(t => t.ToLabel()).ToConcurrentDictionary(i => i.GetCustomAttribute<FieldTypeAttribute>()?.Type ?? i.FullName, i => i.ToLabel() + " (" + i.Name + ")");

            return data;
        }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            /* Editors with this field type have to be refreshed */
            request.Request.AddEditorToRefresh(request.Spid, request.Id);

            return base.Update(request, out errorMessage);
        }
    }
}

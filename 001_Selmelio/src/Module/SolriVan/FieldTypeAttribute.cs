using System;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Marks a DatastoreItemField class as the field type stored under Type in a field's
    /// "fieldtype"; Label is the name the field type picker shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class FieldTypeAttribute : Attribute
    {
        public FieldTypeAttribute(string type, string label)
        {
            Type = type;
            Label = label;
        }

        public string Type { get; }
        public string Label { get; }
    }
}

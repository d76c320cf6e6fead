/*
 * Registers the "app" field type, which adds an app name to the field's serialized data. The name
 * comes from the datastore field's options value, or from the caller through the second
 * constructor.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(NAME, "App")]
    public class App : DatastoreItemField
    {
        public const string NAME = "app";
        private string AppName { get; }
        public App(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DomType = NAME;
            AppName = Field.Options.Value!;
        }
        public App(DatastoreItem item, DatastoreField field, string appName) : base(item, field)
        {
            DomType = NAME;
            AppName = appName;
        }
        /// <summary>
        /// Only the app name is added to the serialized data here.
        /// </summary>
        public override void OnSerializable(Serializable data)
        {
            data.AppName = AppName;
        }
    }
}

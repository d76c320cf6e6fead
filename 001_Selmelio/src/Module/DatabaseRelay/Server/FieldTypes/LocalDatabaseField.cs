using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.DatabaseRelay.Server.FieldTypes
{
    /// <summary>
    /// A selectable database, relative to the local WEBSITE, by its MARK value. This exists in case the user has more than one website registered with the Database Relay on the machine, such as they might if they had both a test and a release version of the website.
    /// </summary>
    [FieldType(TYPE, "Local Database")]
    public class LocalDatabaseField : OfItemsSearchField<Database>
    {
        /// <summary>
        /// The attribute and ToModel share this key, so renaming it detaches fields already stored
        /// under the old type.
        /// </summary>
        public const string TYPE = "LocalDatabase";

        /// <summary>
        /// Evaluated on every access, not cached, so the list follows whatever WEBSITE yields at
        /// that moment.
        /// </summary>
        API API => WEBSITE.DatabaseRelayServerAPI();

        public LocalDatabaseField(DatastoreItem item, DatastoreField field) : base(item, field)
        {
        }

        public override OfItems<Database> MasterGetter() => API.Databases;

        public override string GetName(Database item) => item.Name;

        /// <summary>
        /// Description stays null unless one is passed.
        /// </summary>
        public static DatastoreField.Model ToModel(string name, string label = "Local Database", string description = null)
        {
            return new DatastoreField.Model
            {
                Name = name,
                Label = label,
                Type = TYPE,
                Description = description
            };
        }
    }

}

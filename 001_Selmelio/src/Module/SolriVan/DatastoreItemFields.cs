/*
 * Gives a datastore item access to its fields by name or by model. Each method first gets, creates
 * or updates the field on the item's datastore through the fields API. It then binds that field to
 * this item with ToItemField and returns ToItemField's success flag and error message.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
	public class DatastoreItemFields
	{
        #region Mixins Constructors
        DatastoreItem DatastoreItem { get; }
        #endregion
        Datastore Datastore => this.DatastoreItem.Datastore;
        public DatastoreItemFields(DatastoreItem datastoreItem)
        {
            DatastoreItem = datastoreItem;
        }
        public bool GetOrCreate(string fieldName, out DatastoreItemField datastoreItemField, out string errorMessage)
        {
            return APIExtensions.Fields(this.Datastore).GetOrCreate(fieldName).ToItemField(this.DatastoreItem, out datastoreItemField, out errorMessage);
        }
        public bool CreateOrUpdate(DatastoreField.Model fieldData, out DatastoreItemField datastoreItemField, out string errorMessage)
        {
            return APIExtensions.Fields(this.Datastore).CreateOrUpdate(fieldData).ToItemField(this.DatastoreItem, out datastoreItemField, out errorMessage);
        }
    }
}

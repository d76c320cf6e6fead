/*
 * Carries one datastore item through deletion for a website request. Delete first triggers the
 * "delete" hook so that handlers can clear IsValid to block the deletion. It then refuses items
 * with ids below 1, copies the item into the "caldeletes" table and writes a log entry. Only after
 * that does it remove the item and notify any model collection registered for the datastore. Every
 * refusal or failure puts the message on the request, when there is one, and returns it in the
 * AsyncResult.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module.Logs;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Selmelio.Module.SolriVan
{
    [HookEmitter("delete", typeof(DatastoreItemDeleteRequest))]
    public class DatastoreItemDeleteRequest
    {
        public DatastoreItem DatastoreItem { get; }
        public Datastore Datastore => DatastoreItem.Datastore;

        iWebsite WEBSITE => DatastoreItem.WEBSITE;

        public string Spid => Datastore.Spid;
        public int Id => DatastoreItem.Id;

        public WebsiteRequest Request { get; }

        /// <summary>
        /// Starts true; a false value, whether set by a hook handler or earlier by a caller, stops
        /// the deletion.
        /// </summary>
        public bool IsValid { get; set; } = true;

        public DatastoreItemDeleteRequest(WebsiteRequest req, DatastoreItem item)
        {
            this.Request = req;
            this.DatastoreItem = item;
        }

        const string BackupTable = "caldeletes";
        public async Task<AsyncResult> Delete()
        {
            // The hook runs before any check or change, so handlers see the item as it still
            // exists.
            await WEBSITE.HOOKS.Trigger("delete", this);
            if (!IsValid)
            {
                Request?.SetErrorMessage("This item could not be deleted. Reason: This item is depended upon by other objects.");
                return new AsyncResult("This item could not be deleted. Reason: This item is depended upon by other objects.");
            }
            // An Id of 0 or below stops here, before any backup or log entry is written.
            if (DatastoreItem.Id < 1)
            {
                Request?.SetErrorMessage("This item could not be deleted. Reason: This item is virtual.");
                return new AsyncResult("This item could not be deleted. Reason: This item is virtual.");
            }
            // The backup and the log entry come before the actual delete, while the row can still
            // be read; if _Delete then fails, both remain in place.
            Backup();
            WEBSITE.LogsAPI().Logs.Add(new Logs.Log.Options()
            {
                Item = this.DatastoreItem,
                PastTenseActionWord = "Deleted",
                DebugLevel = 1
            });
            if (!_Delete(out string errorMessage))
            {
                Request?.SetErrorMessage(errorMessage);
                return new AsyncResult(errorMessage);
            }

            return AsyncResult.Success;
        }

        bool _Delete(out string errorMessage)
        {
            // The model collection is notified only after the datastore reports success.
            if (!Datastore.Items.Delete(DatastoreItem.Id, out errorMessage))
            {
                return false;
            }

            // Datastores with no entry in Models.ByDatastore skip the notification.
            if (Selmelio.Sitepages.CMS.Models.ByDatastore.TryGetValue(Datastore.Spid, out iOfItems items))
            {
                items.OnDelete(DatastoreItem.Id);
            }

            return true;
        }

        private void Backup()
        {
            // The insert's error message is not checked, so a failed backup does not stop the
            // deletion.
            WEBSITE.DATABASE.Tables.GetOrCreate(BackupTable).InsertQuick(
                new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "linkid", this.DatastoreItem.Id.ToString() },
                    { "spid", this.Spid },
                    { "body", BackupData() },
                    { "name", $"{this.DatastoreItem.Name} [ID: {this.DatastoreItem.Id}]" },
                    { "datedeleted", DateTime.Now.ToString() }, // NO FORMAT
                    { "parentspid", this.Datastore.ParentDatastoreName }
                }, out string errorMessage);
        }

        private string BackupData()
        {
            // A datastore without a table stores "{}" as the backup body.
            if (Datastore.Table.IsEmpty())
            {
                return "{}";
            }
            var record = WEBSITE.DATABASE.Tables.GetOrCreate(Datastore.Table).Records.Get(this.DatastoreItem.Id);
            // When no record has this Id, record?. gives null and OrDefault supplies "{}".
            return (record?.Data.ToJson()).OrDefault("{}");
        }
    }
}

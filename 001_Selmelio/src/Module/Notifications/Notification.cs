/*
 * Defines the base notification, stored as a datastore item, and its legacy subtype. Every
 * property reads from the item's data and writes straight back to the item. A request reaches
 * Process, which dispatches to OK, Approve or Reject; the legacy implementation triggers the
 * matching hook and then deletes the notification through the shared collection. Model is the JSON
 * used to create a record, and Serializable is the JSON sent to the browser.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Module.Notifications
{
    
    public abstract class Notification : OfItem
    {


        public const string Spid_ = "solrivan-notifications";
        public const string TypeKey = "typename";


        // ABSTRACTS
        public abstract Task<AsyncResult> Approve(SolriVanRequest req);
        public abstract Task<AsyncResult> Reject(SolriVanRequest req);
        public abstract Task<AsyncResult> OK(SolriVanRequest req);
        public abstract void AddTo(Editor editor);

        // PROPERTIES / ACCESSORS
        public Notification(DatastoreItem datastoreItem) : base(datastoreItem)
        {
        }

        /// <summary>
        /// Records with no stored type name fall back to the legacy type name, so older items read
        /// as LegacyNotification.
        /// </summary>
        public string TypeName => Data.Get(TypeKey).OrDefault(LegacyNotification.TYPENAME);
        public DateTime Date { get => Data.Get<DateTime>("dateadded"); set => DatastoreItem.Update("dateadded", value); }
        public Color Color { get => Data.Get("color").ToColor(); set => DatastoreItem.Update("color", value.ToName()); }

        /// <summary>
        /// Stored as an integer under isnotify and cast to NotificationType; subtypes can override
        /// it.
        /// </summary>
        public virtual NotificationType Type { get => (NotificationType)Data.Get<int>("isnotify"); set => DatastoreItem.Update("isnotify", value.ToValue()); }
        public virtual Serializable ToSerializable() => new Serializable(this);
        /// <summary>
        /// Maps the request's type query value to an action: ok, approve or reject. Any other
        /// value, including a missing one, yields a failed result and runs no action.
        /// </summary>
        internal Task<AsyncResult> Process(SolriVanRequest req)
        {
            switch(req.Q("type"))
            {
                case "ok": return OK(req);
                case "approve": return Approve(req);
                case "reject": return Reject(req);
            }
            return Task.FromResult(new AsyncResult("No action in this notification was available to process this request."));
        }
        /// <summary>
        /// Removes this notification through the module's shared collection and turns the
        /// collection's error message into a failed result.
        /// </summary>
        public AsyncResult Delete()
        {
            if(!WEBSITE.NotificationsAPI().Notifications.Delete(this, out string errMsg))
                return new AsyncResult(errMsg);
            return AsyncResult.Success;
        }

        /// <summary>
        /// Does nothing by default; at production startup the collection calls it on every
        /// notification, so subtypes can switch themselves on or off.
        /// </summary>
        public virtual void EnableOrDisable() { }

        /// <summary>
        /// Creation data for a notification. Each Create helper stamps TypeName with the full name
        /// of T, the same key the collection's type index uses, and marks the record enabled.
        /// </summary>
        public class Model : OfItemData<Notification>
        {
            public static Model Create<T>(NotificationType type, string text) where T : Notification => new Model() { TypeName = typeof(T).FullName, Type = type, Name = text, IsEnabled = true };
            public static Model Create<T>(NotificationType type) where T : Notification => new Model() { TypeName = typeof(T).FullName, Type = type, IsEnabled = true };
            public static Model Create<T>() where T : Notification => new Model() { TypeName = typeof(T).FullName, IsEnabled = true };
            public Model()
            {
            }
            public Model(Type type)
            {
                TypeName = type.FullName;
                IsEnabled = true;
            }

            [JsonProperty("active")]
            public bool? IsEnabled { get; set; }

            [JsonProperty("typename")]
            public string TypeName { get; set; }

            /// <summary>
            /// Left out of the JSON when null, so a new record sends no id.
            /// </summary>
            [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
            public int? Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("color")]
            public string _Color => Color?.ToName();
            [JsonIgnore]
            public Color? Color { get; set; }

            [JsonProperty("dateadded")]
            public DateTime? Date { get; set; }

            [JsonProperty("isnotify")]
            public NotificationType? Type { get; set; }

            [JsonProperty("type")]
            public string _Type => Type?.ToName();
        }

        /// <summary>
        /// Browser-facing snapshot copied from the notification when it is built; later changes to
        /// the notification do not show up in it.
        /// </summary>
        public class Serializable : iSerializable
        {
            public Serializable(Notification notification)
            {
                TypeName = notification.TypeName;
                Id = notification.Id;
                Name = notification.Name;
                Color = notification.Color.ToName();
                Date = notification.Date;
                Type = notification.Type;
            }

            [JsonProperty("typename")]
            public string TypeName { get; set; }

            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("color")]
            public string Color { get; set; }

            [JsonProperty("dateadded")]
            public DateTime? Date { get; set; }

            [JsonProperty("isnotify")]
            public NotificationType? Type { get; set; }

            [JsonProperty("type")]
            public string _Type => Type?.ToName();

            public string ToJson() => JsonConvert.SerializeObject(this);


            /// <summary>
            /// The three link fields are left out of the JSON while null, so plain notifications
            /// send no editor link.
            /// </summary>
            [JsonProperty("action", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Action { get; set; }
            [JsonProperty("spid", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string ItemSpid { get; set; }
            [JsonProperty("linkid", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? ItemId { get; set; }

            /// <summary>
            /// Sets the editor link and returns the same instance for chaining.
            /// </summary>
            public Serializable AddEditor(string itemSpid, int itemId)
            {
                ItemSpid = itemSpid;
                ItemId = itemId;
                return this;
            }
        }
    }

    /// <summary>
    /// Declares the three hooks this type triggers, one per action; a legacy notification links to
    /// another datastore item by spid and id.
    /// </summary>
    [HookEmitter(LegacyNotification.NotificationApproved, typeof(LegacyNotification))]
    [HookEmitter(LegacyNotification.NotificationOK, typeof(LegacyNotification))]
    [HookEmitter(LegacyNotification.NotificationRejected, typeof(LegacyNotification))]
    [DefaultAttribute]
    public class LegacyNotification : Notification
    {
        public const string NotificationApproved = "notification-approved";
        public const string NotificationOK = "notification-ok";
        public const string NotificationRejected = "notification-rejected";
        public static readonly string TYPENAME = typeof(LegacyNotification).FullName;
        /// <summary>
        /// Creation data that adds the linked item's spid, its id and the action text; unlike
        /// Serializable, these fields are written even when null.
        /// </summary>
        public class LegacyModel : Model
        {
            [JsonProperty("action")]
            public string Action { get; set; }
            [JsonProperty("spid")]
            public string ItemSpid { get; set; }
            [JsonProperty("linkid")]
            public int? ItemId { get; set; }

        }

        public class LegacySerializable : Notification.Serializable
        {
            /// <summary>
            /// Sends the notifications spid and this notification's own id as the editor link, so
            /// the client opens the notification's editor, which AddTo then fills with the linked
            /// item's tabs.
            /// </summary>
            public LegacySerializable(LegacyNotification notification) : base(notification)
            {
                ItemSpid = Notification.Spid_;
                ItemId = Id;
                Action = notification.Action;
            }
        }

        public LegacyNotification(DatastoreItem item) : base(item) { }

        public string ItemSpid { get => Data.Get("spid"); set => DatastoreItem.Update("spid", value); }
        public int ItemId { get => Data.Get<int>("linkid"); set => DatastoreItem.Update("linkid", value); }
        public string Action { get => Data.Get("action"); set => DatastoreItem.Update("action", value); }

        /// <summary>
        /// Cached on the first read of MetaData; edits to the returned dictionary stay in memory
        /// until SetMetaData writes them back.
        /// </summary>
        private DICT _MetaData = null;
        public DICT MetaData 
        {
            get 
            {
                if(_MetaData == null)
                {
                    _MetaData = Data.Get<DICT>("metadata");
                }
                return _MetaData;
            }
        }

        public void SetMetaData() => DatastoreItem.Update("metadata", MetaData.ToJson());

        /// <summary>
        /// Hook handlers finish before the notification is deleted, so they can still read its
        /// data.
        /// </summary>
        public override async Task<AsyncResult> Approve(SolriVanRequest req)
        {
            await WEBSITE.HOOKS.Trigger(NotificationApproved, this);
            return Delete();
        }
        public override async Task<AsyncResult> OK(SolriVanRequest req)
        {
            await WEBSITE.HOOKS.Trigger(NotificationOK, this);
            return Delete();
        }
        public override async Task<AsyncResult> Reject(SolriVanRequest req) 
        {
            await WEBSITE.HOOKS.Trigger(NotificationRejected, this);
            return Delete();
        }
        public override void AddTo(Editor editor)
        {
            // With no link there is nothing to show, so the editor is left unchanged; the same
            // holds when the linked item can't be found.
            if (ItemSpid.IsEmpty() || ItemId == 0)
                return;
            if (!Selmelio.Sitepages.CMS.DatastoreItems.Get(WEBSITE, ItemSpid, ItemId, out Selmelio.Sitepages.CMS.DatastoreItem item))
                return;
            // Builds the linked item's editor by blocking on the async call, then moves each of
            // its tabs into this editor.
            var referenceEditor = item.ToEditor(editor.WebsiteRequest, false).GetAwaiter().GetResult();
            foreach (var tab in referenceEditor.Tabs.All)
                editor.Tabs.All.Add(tab);
        }
        public override Notification.Serializable ToSerializable() => new LegacySerializable(this);
    }
}

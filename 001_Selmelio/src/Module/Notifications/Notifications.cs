/*
 * Keeps every notification in a datastore-backed collection and indexes the notifications by
 * runtime type name. Creation goes through the base Create. The helpers build legacy models,
 * return an existing record of a type or make one, and reuse a legacy record that matches name,
 * spid and link id instead of adding a duplicate.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using System;
using System.Linq;
using System.Reflection;

namespace Selmelio.Module.Notifications
{
    public class Notifications : OfItemsAbstracts<Notification, Notification.Model>
    {
        private API API { get; }
        private DateTime RefreshAfter = DateTimeExtensions.Never;
        public Notifications(API api) : base(api.Application, Notification.Spid_, Notification.TypeKey) 
        {
            API = api;
            // Groups notifications by the full name of their runtime type, the same string Model
            // stores as TypeName; FirstOrCreate and GetLegacy read this index.
            ByTypes = Lookups.CreateGroup(n => n.GetType().FullName);
        }

        private Database.Collections.OfItems<Notification>.OfItemsLookupGroup<string> ByTypes { get; }

        /// <summary>
        /// Fails on an empty name or spid, a missing link id, or no legacy records at all.
        /// Otherwise it returns the first legacy record whose name, spid and link id all match.
        /// </summary>
        private bool GetLegacy(string name, string spid, int? linkid, out LegacyNotification notification)
        {
            if(name.IsEmpty() || spid.IsEmpty() || !linkid.HasValue)
            {
                notification = null;
                return false;
            }

            if(!ByTypes.TryGetValue(LegacyNotification.TYPENAME, out var typed))
            {
                notification = null;
                return false;
            }
            var all = typed.Select(n => n as LegacyNotification).ToArray();
            notification = all.FirstOrDefault(n => n.Name == name && n.ItemSpid == spid && n.ItemId == linkid.Value);

            return notification != null;
        }

        /// <summary>
        /// Matches the exact type only, because the index key is GetType().FullName, so a subclass
        /// of T does not count. With no match and no data, the new record is created disabled.
        /// </summary>
        public T FirstOrCreate<T>(Notification.Model data = null) where T : Notification
        {
            var typename = typeof(T).FullName;
            if(ByTypes.TryGetValue(typename, out var typed))
                return typed[0] as T;

            if(data == null)
                data = new Notification.Model { IsEnabled = false };

            data.TypeName = typename;
            return Create(data) as T;
        }

        /// <summary>
        /// Only models with no type name or with the legacy type name are checked for a duplicate;
        /// any other type goes straight to Create.
        /// </summary>
        public Notification GetOrCreate(LegacyNotification.LegacyModel options)
        {
            if((options.TypeName.IsEmpty() || options.TypeName == LegacyNotification.TYPENAME) && GetLegacy(options.Name, options.ItemSpid, options.ItemId, out LegacyNotification name))
                return name;

            return Create(options);
        }

        /// <summary>
        /// Returns false both when the id is unknown and when the record isn't a T.
        /// </summary>
        public bool Get<T>(int id, out T notification) where T : Notification
        {
            if(!All.TryGetValue(id, out Notification n))
            {
                notification = null;
                return false;
            }
            notification = n as T;
            return notification != null;
        }

        /// <summary>
        /// Overwrites any TypeName in data with T's name; the result is null if the created object
        /// isn't a T.
        /// </summary>
        public T Create<T>(Notification.Model data) where T : Notification
        {
            data.TypeName = typeof(T).FullName;
            var notification = Create(data);
            return notification as T;
        }

        public override Notification Create(Notification.Model model)
        {
            var notification = base.Create(model);
            return notification;
        }

        public Notification Create(string name, string spid, int linkid)
        {
            // TypeName and IsEnabled are left unset here.
            var model = new LegacyNotification.LegacyModel 
            { 
                Name = name, 
                ItemSpid = spid, 
                ItemId = linkid,
            };
            return Create(model);
        }
        public Notification Create(string name, string spid, int linkid, Color color)
        {
            var model = new LegacyNotification.LegacyModel
            {
                Name = name,
                ItemSpid = spid,
                ItemId = linkid,
                Color = color,
            };
            return Create(model);
        }

        public override bool Delete(Notification notification, out string errorMessage)
        {
            if(!base.Delete(notification, out errorMessage))
                return false;

            return true;
        }

        private void CheckRefresh()
        {
            if(DateTime.Now.IsAfter(RefreshAfter))
            {
                Refresh();
                RefreshAfter = DateTime.Now.AddMinutes(7);
            }            
        }

        /// <summary>
        /// Iterates over a copy of the values, so the loop doesn't run on the live collection while
        /// each notification acts.
        /// </summary>
        public void EnableOrDisable()
        {
            foreach(var notification in All.Values.ToArray())
                notification.EnableOrDisable();
        }


        /// <summary>
        /// Creates an enabled record tagged with the given type's full name.
        /// </summary>
        public override void AutoCreateSingleton(Type type)
        {
            Create(new Notification.Model(type));
        }
    }
}

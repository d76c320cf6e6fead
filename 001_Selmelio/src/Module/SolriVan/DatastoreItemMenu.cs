/*
 * Builds the menu for one datastore item: its spid, id, title, subtitles and buttons. The
 * constructor adds the default buttons, then passes the menu to every callback subscribed for the
 * item's spid so those callbacks can add titles or buttons. Callbacks live in a static concurrent
 * registry, so only those subscribed before a menu is created affect it.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.SolriVan
{
    public class DatastoreItemMenu : iSerializable
    {
        /// <summary>
        /// Excluded from JSON, so a serialized menu carries only the ids, the texts and the
        /// buttons.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DatastoreItem DatastoreItem { get; }
        public DatastoreItemMenu(DatastoreItem datastoreItem, User user)
        {
            this.DatastoreItem = datastoreItem;
            this.Spid = this.DatastoreItem.Spid;
            this.Id = this.DatastoreItem.Id;

            
            this.Buttons.Add(new Button() { Label = "Edit Window Settings", Action = "af-datastore-window-color", Icon = "paint-brush", Spid = this.DatastoreItem.Spid, Id = this.DatastoreItem.Id });
            
            // Every user gets the window settings button; only users with the super admin role
            // also get the datastore edit button.
            if(user.Roles.Contains<SuperAdminRole>())
            {
                this.Buttons.Add(new Button() { Label = "Edit Datastore", Action = "af-datastore-edit", Icon = "server", Spid = this.DatastoreItem.Spid, Id = this.DatastoreItem.Id });
            }

            this.SendToHooks();
        }

        public int Id { get; set; }
        public string Spid { get; set; }
        public string Title { get; set; } = string.Empty;
        public List<string> SubTitles { get; set; } = new List<string>();
        public List<Button> Buttons { get; set; } = new List<Button>();

        void SendToHooks()
        {
            if(Hooks.Callbacks.TryGetValue(this.DatastoreItem.Spid, out var actions))
            {
                // Iterates a snapshot of the bag. A concurrent bag does not keep insertion order,
                // so callbacks may run in any order.
                foreach(var action in actions.ToArray())
                {
                    action.Invoke(this);
                }
            }
        }

        public static class Hooks
        {
            public static void Subscribe(string spid, Action<DatastoreItemMenu> callback)
            {
                if(Callbacks.TryGetValue(spid, out var actions))
                {
                    actions.Add(callback);
                }
                else
                {
                    Callbacks.TryAdd(spid, new ConcurrentBag<Action<DatastoreItemMenu>>() { callback });
                }                
            }
            internal static ConcurrentDictionary<string, ConcurrentBag<Action<DatastoreItemMenu>>> Callbacks { get; } = new ConcurrentDictionary<string, ConcurrentBag<Action<DatastoreItemMenu>>>();
        }

        public class Button
        {
            public string Label { get; set; }
            public string Action { get; set; }
            public string Icon { get; set; }
            public string Spid { get; set; }
            public int Id { get; set; }
        }
    }
}

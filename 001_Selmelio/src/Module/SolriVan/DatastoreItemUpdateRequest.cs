/*
 * Wraps one field change on a datastore item, holding the request, the field, the value read
 * before the change, the requested value and the final value to be written. Update first awaits
 * the website's "item-update-before" listeners and the OnUpdate attribute hooks, which may call
 * Invalidate or change FinalValue. It then returns the stored error if the request was
 * invalidated, otherwise asks the field to apply the change. Only after that succeeds does it
 * await "item-update" listeners and run the callbacks registered in the static Hooks registry for
 * this spid. When TriggerHooks is false, both hook stages are skipped.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Selmelio.Module.SolriVan.OnUpdateAttribute;

namespace Selmelio.Module.SolriVan
{
    [HookEmitter("item-update-before", typeof(DatastoreItemUpdateRequest))]
    [HookEmitter("item-update",typeof(DatastoreItemUpdateRequest))]
    public class DatastoreItemUpdateRequest: iAttributeHook
    {
        public ArgyleFoxRequest Request { get; }
        public DatastoreItemField Field { get; }
        
        public DatastoreItem DatastoreItem => Field.Item;

        public Datastore Datastore => DatastoreItem.Datastore;

        public iWebsite WEBSITE => Request.WEBSITE;

        public string Spid => Datastore.Spid;

        public int Id => DatastoreItem.Id;
        public bool TriggerHooks { get; set; } = true;
        public bool IsValid { get; private set; } = true;

        internal DatastoreItemUpdateRequest(ArgyleFoxRequest req, DatastoreItemField field, string value)
        {
            Request = req;
            Field = field;
            RequestedValue = value.FixQuotes();
            // FinalValue starts as the requested value, so if no hook changes it, the requested
            // value is what gets written.
            FinalValue = RequestedValue;

            // The data lookup uses the lowercased name, but the check below compares the name
            // exactly, so only a field named "lastmodified" in lower case turns hooks off.
            PreviousValue = DatastoreItem.Data.Get(Field.Name.ToLowerInvariant());

            if (Field.Name == "lastmodified")
            {
                TriggerHooks = false;
            }
        }

        /// <summary>
        /// Explicit interface implementation: the datastore's spid serves as the action key,
        /// visible only through iAttributeHook.
        /// </summary>
        string iAttributeHook.Action => Spid;
        public string PreviousValue { get; }
        public string RequestedValue { get; set; }
        public string FinalValue { get; set; }
        private string InvalidatedErrorMessage;
        /// <summary>
        /// Each call overwrites the message, so the last caller's message is the one Update
        /// returns. IsValid is never set back to true.
        /// </summary>
        public void Invalidate(string errorMessage)
        {
            InvalidatedErrorMessage = errorMessage;
            IsValid = false;
        }
        public class Serializable:iSerializable
        {
            [Newtonsoft.Json.JsonPropertyAttribute("spid")]
            public string Spid { get; set;  }

            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set;  }
            [Newtonsoft.Json.JsonPropertyAttribute("field")]
            public string Field { get; set;  }
            [Newtonsoft.Json.JsonPropertyAttribute("value")]
            public string Value { get; set;  }

            [Newtonsoft.Json.JsonPropertyAttribute("type")]
            public string Type { get; set;  }
            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set;  }

        }
        /// <summary>
        /// Value is taken from FinalValue, so the snapshot reflects any change a hook made rather
        /// than the requested value.
        /// </summary>
        public Serializable ToSerializable()
        {
            return new Serializable()
            {
                Spid = Datastore.Spid,
                Id = DatastoreItem.Id,
                Field = FieldName,
                Value = FinalValue,

                Type = Field.Field.Type,
                Name = DatastoreItem.Name
            };
        }
        
        private string FieldName => Field.Name;

        /// <summary>
        /// Listeners on "item-update-before" and the [OnUpdate] methods of the datastore may call
        /// Invalidate or change FinalValue, so validity is checked only after they run. The
        /// after-hooks run only once the field update has succeeded.
        /// </summary>
        internal async Task<AsyncResult> Update()
        {
            if (TriggerHooks)
            {
                await WEBSITE.HOOKS.Trigger("item-update-before", this);
                await OnUpdateAttribute.Hooks.Invoke(this);
            }

            if (!IsValid)
            {
                return new AsyncResult(InvalidatedErrorMessage);
            }

            // If the field rejects the update, its error is returned and the after-hooks do not
            // run.
            if (!Field.Update(this, out string err))
            {
                return new AsyncResult(err);
            }

            if (TriggerHooks)
            {
                await WEBSITE.HOOKS.Trigger("item-update", this);
                // Registered callbacks run synchronously after the awaited website listeners.
                Hooks.Trigger(this);
            }

            return AsyncResult.Success;
        }

        public static class Hooks
        {
            /// <summary>
            /// Static, so registrations are shared by every request in the process and are kept for
            /// its lifetime; the key is the datastore spid.
            /// </summary>
            internal static System.Collections.Concurrent.ConcurrentDictionary<string,System.Collections.Concurrent.ConcurrentBag<Action<DatastoreItemUpdateRequest>>> _OnUpdate { get; } =
                new System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentBag<Action<DatastoreItemUpdateRequest>>>();

            /// <summary>
            /// Callbacks are only ever added, never removed, and registering the same callback
            /// twice makes it run twice.
            /// </summary>
            public static void OnUpdate(string spid, Action<DatastoreItemUpdateRequest> callback)
            {
                if (_OnUpdate.TryGetValue(spid, out System.Collections.Concurrent.ConcurrentBag<Action<DatastoreItemUpdateRequest>> list))
                {
                    list.Add(callback);
                    return;
                }

                _OnUpdate.TryAdd(spid,new System.Collections.Concurrent.ConcurrentBag<Action<DatastoreItemUpdateRequest>>() { callback });
            }


            /// <summary>
            /// A spid with no registered callbacks does nothing. ConcurrentBag does not guarantee
            /// that callbacks run in registration order.
            /// </summary>
            internal static void Trigger(DatastoreItemUpdateRequest req)
            {
                if (_OnUpdate.TryGetValue(req.Spid, out System.Collections.Concurrent.ConcurrentBag<Action<DatastoreItemUpdateRequest>> list))
                {
                    foreach (var item in list)
                    {
                        item.Invoke(req);
                    }

                    return;
                }
            }
        }
    }
}

/*
 * Keeps an API key's capability list as a set of capability type full names, loaded lazily from
 * the key's data entry as Base64-encoded JSON and written back whole after every change. The
 * stored set acts as a whitelist or a blacklist depending on the parent key's
 * CapabilitiesAccessMode at the moment of each call. Allow and Disallow therefore map to adding or
 * removing names, and the checks invert their result to match. Type-based overloads first resolve
 * a capability instance through the website's API registry.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Selmelio.Module.APIServer
{
    public class APIKeyCapabilities
    {
        /// <summary>
        /// Name of the data entry that holds the Base64 JSON; changing it makes existing keys load
        /// an empty set.
        /// </summary>
        private const string Key = "capabilities";
        private APIKey Parent { get; }
        internal APIKeyCapabilities(APIKey apiKey)
        {
            Parent = apiKey;
            // Nothing is read from Parent.Data until All is first touched.
            _All = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, string>>(AllGetter);
        }

        private Lazy<ConcurrentDictionary<string, string>> _All { get; }
        private ConcurrentDictionary<string, string> All => _All.Value;
        /// <summary>
        /// Any failure gives an empty set: a missing or empty entry, a value that is not valid
        /// Base64, or JSON that does not parse.
        /// </summary>
        private ConcurrentDictionary<string, string> AllGetter()
        {
            if (!GetJson(out var json))
            {
                return new ConcurrentDictionary<string, string>();
            }
            try
            {
                return JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(json);
            }
            catch
            {
                return new ConcurrentDictionary<string, string>();
            }
        }

        private bool GetJson(out string json)
        {
            var value = Parent.Data.Get(Key);
            if (value.IsEmpty())
            {
                json = null;
                return false;
            }
            try
            {
                json = value.FromBase64();
                return true;
            }
            catch
            {
                json = null;
                return false;
            }
        }

        private void Update()
        {
            // Writes the whole dictionary rather than a delta, so each Add or Remove costs one
            // full serialize and store; an empty set is stored as the Base64 of {}.
            Parent.Data.Update(Key, JsonConvert.SerializeObject(All).ToBase64());
        }

        public void Add(Capability capability)
        {
            // Skipping names that are already present avoids a needless write to Parent.Data.
            if (Contains(capability))
            {
                return;
            }
            // Key and value are both the runtime type's full name, so a subclass instance is
            // stored under its own name, not its base type's.
            All.TryAdd(capability.GetType().FullName, capability.GetType().FullName);
            Update();
        }

        private API API => Parent.WEBSITE.APIServerAPI();

        private void Add(IEnumerable<Type> capabilityTypes)
        {
            foreach (var capabilityType in capabilityTypes)
            {
                // Types the registry cannot resolve are skipped without error.
                if (API.Capabilities.Get(capabilityType, out var capability))
                {
                    Add(capability);
                }
            }
        }

        private void Remove(IEnumerable<Type> capabilityTypes)
        {
            foreach (var capabilityType in capabilityTypes)
            {
                if (API.Capabilities.Get(capabilityType, out var capability))
                {
                    Remove(capability);
                }
            }
        }

        public void Allow(Capability capability)
        {
            // Example: in whitelist mode Allow adds the name, while in any other mode it removes
            // the name from the blacklist, so the capability is no longer denied.
            if (Parent.CapabilitiesAccessMode == AccessModes.Whitelist)
            {
                Add(capability);
            }
            else
            {
                Remove(capability);
            }
        }

        public void Disallow(Capability capability)
        {
            if (Parent.CapabilitiesAccessMode == AccessModes.Whitelist)
            {
                Remove(capability);
            }
            else
            {
                Add(capability);
            }
        }

        public void Allow(IEnumerable<Type> capabilityTypes)
        {
            if (Parent.CapabilitiesAccessMode == AccessModes.Whitelist)
            {
                Add(capabilityTypes);
            }
            else
            {
                Remove(capabilityTypes);
            }
        }

        public void Disallow(IEnumerable<Type> capabilityTypes)
        {
            if (Parent.CapabilitiesAccessMode == AccessModes.Whitelist)
            {
                Remove(capabilityTypes);
            }
            else
            {
                Add(capabilityTypes);
            }
        }

        public bool IsAllowed<T>() where T : Capability
        {
            if (Parent.CapabilitiesAccessMode == AccessModes.Whitelist)
            {
                // Checks typeof(T), the static type, whereas the instance overloads use the
                // runtime type.
                return All.ContainsKey(typeof(T).FullName);
            }
            return !All.ContainsKey(typeof(T).FullName);
        }

        public bool IsAllowed(Capability capability)
        {
            if (Parent.CapabilitiesAccessMode == AccessModes.Whitelist)
            {
                return Contains(capability);
            }
            return !Contains(capability);
        }

        internal void Remove(Capability capability)
        {
            if (!Contains(capability))
            {
                return;
            }
            All.TryRemove(capability.GetType().FullName, out var _);
            Update();
        }

        internal bool Contains(Capability capability) => All.ContainsKey(capability.GetType().FullName);

        /// <summary>
        /// Makes the same decision as IsAllowed, and adds a message naming the capability through
        /// Description() when it is refused; errorMessage is null on success.
        /// </summary>
        internal bool IsAuthorized(Capability capability, out string errorMessage)
        {
            if (Parent.CapabilitiesAccessMode == AccessModes.Whitelist)
            {
                if (All.ContainsKey(capability.GetType().FullName))
                {
                    errorMessage = null;
                    return true;
                }
                errorMessage = "The capability [" + capability.Description() + "] is not on this API key's whitelist.";
                return false;
            }

            if (All.ContainsKey(capability.GetType().FullName))
            {
                errorMessage = "The capability [" + capability.Description() + "] is on this API key's blacklist.";
                return false;
            }

            errorMessage = null;
            return true;
        }
    }
}

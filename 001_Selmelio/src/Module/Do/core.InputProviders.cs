/*
 * Keeps a registry of input providers, which build an Input form for an item chosen by id.
 * Provider types are found among the website's plugins, created with the website and keyed by an
 * MD5 of their full type name. InputProvider<T> lazily loads its item collection, resolves the id
 * to an item and then asks the subclass to build the form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Do {
    public class InputProviders {
        iWebsite WEBSITE { get; }
        internal InputProviders(iWebsite website) {
            WEBSITE = website;
            this._All = this.GetLazy(AllGetter);
        }
        #region All
        Lazy<ConcurrentDictionary<string, InputProvider>> _All { get; }
        internal ConcurrentDictionary<string, InputProvider> All => this._All.Value;
        /// <summary>
        /// The registry is built on first access to All. A type that fails to construct or does not
        /// cast is logged and skipped, and TryAdd keeps the first provider for a given key.
        /// </summary>
        private ConcurrentDictionary<string, InputProvider> AllGetter() {
            var all = new ConcurrentDictionary<string, InputProvider>();
            foreach (var type in this.WEBSITE.Plugins.TypesFor<InputProvider>()) {
                try {
                    if (Activator.CreateInstance(type, WEBSITE) is InputProvider provider) {
                        all.TryAdd(provider.Key, provider);
                    } else {
                        ConsoleLogger.Important(WEBSITE, GetType(), "Error activating " + type.FullName + " because it wouldn't cast");
                    }
                } catch (Exception ex) {
                    ConsoleLogger.Important(WEBSITE, GetType(), "Error activating " + type.FullName + " because " + ex.Message);
                }
            }

            return all;
        }
        #endregion
    }

    public abstract class InputProvider {

        public InputProvider(iWebsite website) {
            WEBSITE = website;
            // The key comes only from the type's full name, so it stays the same for that type
            // across instances.
            Key = GetType().FullName.ToMD5();
        }
        public string Key { get; }
        public iWebsite WEBSITE { get; }
        internal abstract bool GetInput(int id, out Input input, out string errorMessage);
    }

    public abstract class InputProvider<T> : InputProvider where T : OfItem {
        public InputProvider(iWebsite website) : base(website) {
            this._Items = this.GetLazy(this.GetItems);
        }
        #region Items
        private Lazy<OfItems<T>> _Items { get; }
        public OfItems<T> Items => this._Items.Value;
        public abstract OfItems<T> GetItems();
        #endregion
        public abstract bool GetInput(T item, out Input input, out string errorMessage);
        /// <summary>
        /// Fails with "item [id] not found." when the id is not in Items. If the subclass fails,
        /// its message gets a prefix, so "x" becomes "could not get input because x".
        /// </summary>
        internal override bool GetInput(int id, out Input input, out string errorMessage) {
            if (!Items.Get(id, out T item)) {
                input = null;
                errorMessage = $"item [{id}] not found.";
                return false;
            }
            if (!GetInput(item, out input, out errorMessage)) {
                errorMessage = "could not get input because " + errorMessage;
                return false;
            }
            errorMessage = null;
            return true;
        }

    }
}

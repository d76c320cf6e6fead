/*
 * Extension helpers for a website and its content items, all kept in one static class. They look
 * up model views in the website's registries, by a given name or by the requested type's full
 * name. They wrap factories in Lazy values, fetch datastores and datastore items, move an item
 * within a list or array, and copy contact fields into string dictionaries under a key prefix.
 * They also make draft clones of items and render them. Three reflection lookups cache, per type,
 * the public properties whose type has a given interface, each cache guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Web;
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS {

    public static class ApplicationExtensions {

        /// <summary>
        /// Looks the view up by registered name, then checks its runtime type against T. The result
        /// is false with a message when the website is not a Website, the name is missing, or the
        /// view is of another type. On success errorMessage is null.
        /// </summary>
        public static bool GetModelView<T>(this iWebsite website, string name, out T view, out string errorMessage) where T : ModelView
        {
            var w = website as Website;
            if( w == null ){
                view = null;
                errorMessage = "Error boxing the website object";
                return false;
            }

            ModelView modelView;
            // The name lookup goes through ModelViews.All, while the overload below uses
            // ModelViews.ByType.
            if ( !w.ModelViews.All.TryGetValue(name, out modelView) ){
                view = null;
                errorMessage = "View of name [" + name + "] not found";
                return false;
            }

            // The "as" cast yields null instead of throwing when the stored view is not a T, and
            // that null is reported as a type mismatch.
            view = modelView as T;
            if (view == null) {
                errorMessage = name + " is of the wrong view type [" + modelView.GetType().FullName + "].";
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Finds the view without a name: it uses typeof(T).FullName as the key into
        /// ModelViews.ByType, so only a view registered under exactly that type name is found.
        /// </summary>
        public static bool GetModelView<T>(this iWebsite website, out T view, out string errorMessage) where T : ModelView
        {
            var w = website as Website;
            if (w == null){
                view = null;
                errorMessage = "Error boxing the website object";
                return false;
            }

            var name = typeof(T).FullName;
            ModelView modelView;
            if(!w.ModelViews.ByType.TryGetValue(name, out modelView)){
                view = null;
                errorMessage = "View of type [" + name + "] not found";
                return false;
            }

            view = modelView as T;
            if (view == null){
                errorMessage = "Wrong view type instantiated. Theoretically, this should never happen.";
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Default Lazy construction, so the factory runs once, on first Value access, with
        /// thread-safe publication.
        /// </summary>
        public static System.Lazy<T> GetLazy<T>(Func<T> func){
            return new System.Lazy<T>(func);
        }

        public static System.Lazy<T> GetLazy<T>(this iWebsite application, Func<T> func){
            return GetLazy(func);
        }

        /// <summary>
        /// The logger is created only when Value is first read, so building the Lazy costs nothing
        /// if it is never logged to.
        /// </summary>
        public static System.Lazy<ConsoleLogger> GetConsoleLogger(this iWebsite application, object sender){
            return application.GetLazy(() => application.SERVICE.GetLogger(sender));
        }

        public static bool GetDatastoreItem(this iWebsite application, string spid, int id, out DatastoreItem datastoreItem) {
            return DatastoreItems.Get(application, spid, id, out datastoreItem);
        }

        public static Datastore GetDatastore(this iWebsite application, string spid){
            return application.Datastores.Get(spid);
        }

        /// <summary>
        /// Moves item to sit directly after before, or to the front when before is null or not in
        /// the list, and returns the same list instance. An item not yet in the list is inserted as
        /// well. For example, [A,B,C] with item A and before B: removing A gives [B,C], B is at
        /// index 0, and A is inserted at 1, giving [B,A,C].
        /// </summary>
        public static List<T> SetListOrder<T>(this List<T> list, T item, T before) where T : class {
            // A before that is absent is treated like null, so the item goes to the front instead
            // of IndexOf returning -1.
            if (before != null && !list.Contains(before)) {
                before = null;
            }
            if (before == null) {
                list.Remove(item);
                list.Insert(0, item);
            }
            else {
                // Removing first matters: the index of before is read only after item's old slot
                // is gone, so positions after the removal point have already shifted down.
                list.Remove(item);
                var index = list.IndexOf(before);
                var i = index + 1;
                // When before is last, index + 1 equals Count and Add appends, giving the same
                // result as inserting at the end.
                if (i < list.Count) {
                    list.Insert(i, item);
                }
                else {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Same ordering rules as the List overload, but on a copy. The input array is untouched
        /// and a new array is returned.
        /// </summary>
        public static T[] SetListOrder<T>(this T[] items, T item, T before) where T : class {
            var list = items.ToList();
            if (before != null && !list.Contains(before)) {
                before = null;
            }
            if (before == null) {
                list.Remove(item);
                list.Insert(0, item);
            }
            else {
                list.Remove(item);
                var index = list.IndexOf(before);
                var i = index + 1;
                if (i < list.Count) {
                    list.Insert(i, item);
                }
                else {
                    list.Add(item);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Copies every entry of the contact info's dictionary form into u, with each key prefixed.
        /// A null contactInfo leaves u unchanged. The same dictionary is returned so calls can
        /// chain.
        /// </summary>
        public static Dictionary<string, string> Include(this Dictionary<string, string> u, string prefix, OfItemContactInfo.Serializable contactInfo) {
            if (contactInfo == null) {
                return u;
            }
            var dict = contactInfo.ToDictionary();
            foreach (var pair in dict) {
                // Each key is written through the three-argument Include extension, so that
                // method's rules for existing keys and empty values apply.
                u.Include(prefix + pair.Key, pair.Value);
            }
            return u;
        }

        /// <summary>
        /// Writes twelve fixed contact fields under prefix-based keys (for example prefix "bill_"
        /// gives "bill_company"). Each serialized value is passed together with the matching value
        /// from item. Only a null contactInfo is checked, so item must not be null.
        /// </summary>
        public static Dictionary<string, string> Include(this Dictionary<string, string> u, string prefix, OfItemContactInfo.Serializable contactInfo, OfItemContactInfo item) {
            if (contactInfo == null) {
                return u;
            }
            // Each Include returns the dictionary, so the calls chain and the last one returns u.
            return u.Include(prefix + "company", contactInfo.Company, item.Company)
                    .Include(prefix + "firstname", contactInfo.FirstName, item.FirstName)
                    .Include(prefix + "lastname", contactInfo.LastName, item.LastName)
                    .Include(prefix + "phone", contactInfo.Phone, item.Phone)
                    .Include(prefix + "phone2", contactInfo.Phone2, item.Phone2)
                    .Include(prefix + "email", contactInfo.Email, item.Email)
                    .Include(prefix + "address1", contactInfo.Address1, item.Address1)
                    .Include(prefix + "address2", contactInfo.Address2, item.Address2)
                    .Include(prefix + "city", contactInfo.City, item.City)
                    .Include(prefix + "province", contactInfo.ProvinceCode, item.ProvinceCode)
                    .Include(prefix + "country", contactInfo.CountryCode, item.CountryCode)
                    .Include(prefix + "pcode", contactInfo.PostalCode, item.PostalCode);
        }

        /// <summary>
        /// Builds a new DatastoreItem with the same datastore and id but with a draft clone of its
        /// data, so the original item keeps its data.
        /// </summary>
        public static DatastoreItem ToDraftClone(this DatastoreItem original) {
            return new DatastoreItem(original.Datastore, original.Id, original.Data.ToDraftClone());
        }

        /// <summary>
        /// Wraps the cloned datastore item in a fresh model instance of type T. The return value is
        /// the success flag from Models.CreateInstance.
        /// </summary>
        public static bool ToDraftClone<T>(this T item, out T clonedItem) where T:OfItem {
            return Models.CreateInstance(item.DatastoreItem.ToDraftClone(), out clonedItem);
        }

        /// <summary>
        /// Same as the out overload, but returns default(T), which is null for these class types,
        /// when the instance cannot be created.
        /// </summary>
        public static T ToDraftClone<T>(this T item) where T : OfItem {
            T clonedItem;
            return Models.CreateInstance(item.DatastoreItem.ToDraftClone(), out clonedItem)
                ? clonedItem
                : default(T);
        }

        /// <summary>
        /// Renders a draft clone with the template. When cloning fails it returns an HTML comment
        /// naming T, so the page shows no markup for the item.
        /// </summary>
        public static string ToDraftHtml<T>(this T item, string template) where T : OfItem {
            T clonedItem;
            return !item.ToDraftClone(out clonedItem)
                ? "<!-- unable to clone type=" + typeof(T).FullName + " -->"
                : clonedItem.ToHtml(template);
        }


        /// <summary>
        /// Returns the public properties, keyed by name, whose type implements iOfItems and which
        /// lack NotExportableAttribute. Results are cached per type. The returned dictionary is the
        /// cached instance shared by all callers, so it must not be modified.
        /// </summary>
        public static Dictionary<string, PropertyInfo> OfItemsProperties(this Type type) {
            Dictionary<string, PropertyInfo> dict;
            // Fast path without locking: the concurrent dictionary can be read while another
            // thread is filling it.
            if (OfItemsPropertiesCache.TryGetValue(type, out dict)) {
                return dict;
            }
            // Double-checked: a second thread that waited on the lock finds the first thread's
            // result instead of scanning the type again.
            lock (OfItemsPropertiesLocker) {
                if (OfItemsPropertiesCache.TryGetValue(type, out dict)) {
                    return dict;
                }
                dict = new Dictionary<string, PropertyInfo>();
                foreach (var pair in type.PublicProperties().Where(pair => !pair.Value.IsDefined(typeof(NotExportableAttribute)) && pair.Value.PropertyType.HasInterface(typeof(iOfItems)))) {
                    dict[pair.Key] = pair.Value;
                }
                // TryAdd after the check under lock never meets an existing key for this type,
                // because every writer goes through the same lock.
                OfItemsPropertiesCache.TryAdd(type, dict);
                return dict;
            }
        }

        /// <summary>
        /// Each of the three property caches has its own lock, so building one kind of lookup does
        /// not block the others.
        /// </summary>
        private static object OfItemsPropertiesLocker = new object();
        private static ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> OfItemsPropertiesCache { get; } = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Same caching pattern as OfItemsProperties, but selects properties whose type implements
        /// iOfItemsCategory.
        /// </summary>
        public static Dictionary<string, PropertyInfo> OfItemsCategoryProperties(this Type type) {
            Dictionary<string, PropertyInfo> dict;
            if (OfItemsCategoryPropertiesCache.TryGetValue(type, out dict)) {
                return dict;
            }
            lock (OfItemsCategoryPropertiesLocker) {
                if (OfItemsCategoryPropertiesCache.TryGetValue(type, out dict)) {
                    return dict;
                }
                dict = new Dictionary<string, PropertyInfo>();
                foreach (var pair in type.PublicProperties().Where(pair => !pair.Value.IsDefined(typeof(NotExportableAttribute)) && pair.Value.PropertyType.IsOfItemsCategory())) {
                    dict[pair.Key] = pair.Value;
                }
                OfItemsCategoryPropertiesCache.TryAdd(type, dict);
                return dict;
            }
        }

        /// <summary>
        /// Also used as the filter in OfItemsCategoryProperties, so both agree on what counts as a
        /// category.
        /// </summary>
        public static bool IsOfItemsCategory(this Type type) {
            return type.HasInterface(typeof(iOfItemsCategory));
        }

        private static object OfItemsCategoryPropertiesLocker = new object();
        private static ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> OfItemsCategoryPropertiesCache { get; } = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();


        /// <summary>
        /// Same caching pattern again, selecting properties whose type implements
        /// iOfItemsCategoryExportable.
        /// </summary>
        public static Dictionary<string, PropertyInfo> OfItemsExportableProperties(this Type type) {
            Dictionary<string, PropertyInfo> dict;
            if (OfItemsExportablePropertiesCache.TryGetValue(type, out dict)) {
                return dict;
            }
            lock (OfItemsExportablePropertiesLocker) {
                if (OfItemsExportablePropertiesCache.TryGetValue(type, out dict)) {
                    return dict;
                }
                dict = new Dictionary<string, PropertyInfo>();
                foreach (var pair in type.PublicProperties().Where(pair => !pair.Value.IsDefined(typeof(NotExportableAttribute)) && pair.Value.PropertyType.IsOfItemsExportable())) {
                    dict[pair.Key] = pair.Value;
                }
                OfItemsExportablePropertiesCache.TryAdd(type, dict);
                return dict;
            }
        }

        public static bool IsOfItemsExportable(this Type type) {
            return type.HasInterface(typeof(iOfItemsCategoryExportable));
        }

        private static object OfItemsExportablePropertiesLocker = new object();
        private static ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> OfItemsExportablePropertiesCache { get; } = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Shortcut so callers can write item.Logs() in place of OfItemLogs.Get(item).
        /// </summary>
        public static OfItemLogs Logs(this OfItem item) {
            return OfItemLogs.Get(item);
        }


    }
}

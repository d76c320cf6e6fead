/*
 * Holds lookup data and small helpers for the CMS. MIME types, Canadian cities and Canadian postal
 * codes are each read from an embedded JSON resource on first access, cached in a lazy value, then
 * served from memory. Publishable datastore collections publish in two passes. First, page
 * sections of their module and section whose item no longer exists are deleted, and the pages they
 * sat on are deleted if empty or otherwise disabled. Then each publishable item's page is
 * published. Other helpers expose property metadata for the UI and an image anchor read from item
 * data.
 */
using Selmelio.Core;
using System.IO;
using System;
using System.Reflection;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using System.Linq;

namespace Selmelio.Sitepages.CMS
{
    public static class MimeTypes
    {
        public const string Default = "application/octet-stream";

        /// <summary>
        /// Read once from the embedded mimetypes.json resource on first access; lookups use the
        /// dictionary's default case-sensitive comparer, so the key text must match exactly.
        /// </summary>
        public static ConcurrentDictionary<string, string> All
        {
            get { return _All.Value; }
        }

        static ConcurrentDictionary<string, string> AllGetter()
        {
            var resource = Selmelio.Core.AssemblyExtensions.TextResource(Assembly.GetExecutingAssembly(), "Selmelio.Resources.Definitions.mimetypes.json");
            return JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(resource);
        }

        /// <summary>
        /// Get the lower-case file extension of a filename.
        /// </summary>
        private static string ToFileExtension(this string filename)
        {
            // Takes the text after the last dot, lower-cased: "Photo.JPG" gives "jpg", a FileInfo
            // extension ".png" gives "png", and a name with no dot such as "README" yields the
            // whole name, "readme".
            string extension = filename.Trim().Split('.').LastOrDefault();

            if (extension == null)
                extension = string.Empty;

            return extension.ToLower();
        }

        /// <summary>
        /// Get the file type for a particular file extension.
        /// </summary>
        public static string GetOrDefault(string fileExtension)
        {
            // Unlike ToMimeType, the extension is not lower-cased here, so "PNG" and "png" can
            // give different results; any miss returns Default.
            if (All.TryGetValue(fileExtension.StripStarting("."), out string mimeType))
                return mimeType;

            return Default;
        }

        /// <summary>
        /// Convert and filename to the MIME Type.
        /// </summary>
        public static string ToMimeType(this string filename)
        {
            if (All.TryGetValue(filename.ToFileExtension(), out string mimeType))
                return mimeType;

            return Default;
        }

        /// <summary>
        /// Convert FileInfo to the MIME Type.
        /// </summary>
        public static string ToMimeType(this FileInfo file)
        {
            // FileInfo.Extension keeps its leading dot, which ToFileExtension drops when it splits
            // on '.'.
            return file.Extension.ToMimeType();
        }

        static Lazy<ConcurrentDictionary<string, string>> _All { get; } = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, string>>(AllGetter);
    }

    /// <summary>
    /// Used by the UI to create human-readable big letter properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class PropertyAttribute : Attribute
    {
        public PropertyAttribute(string key)
        {
            Key = key;
            // With only a key, the label is derived from it with Capitalize and no input type is
            // set.
            Label = key.Capitalize();
            Type = InputFieldTypes.None;
        }

        public PropertyAttribute(string key, string label)
        {
            Key = key;
            Label = label;
            Type = InputFieldTypes.None;
        }

        public PropertyAttribute(string key, string label, InputFieldTypes type)
        {
            Key = key;
            Label = label;
            Type = type;
        }

        public string Key { get; }
        public string Label { get; }
        public InputFieldTypes Type { get; }

    }

    public class OfDatastoreItemImageAnchor
    {
        /// <summary>
        /// Used for either axis when the item has no stored value, so an unset anchor renders as
        /// "50% 50%".
        /// </summary>
        public const string Default = "50%";

        public iOfItem Item { get; }
        public string Prefix { get; }
        public OfDatastoreItemImageAnchor(iOfItem item, string prefix)
        {
            Item = item;
            Prefix = prefix;
        }

        /// <summary>
        /// Reads the prefixed key with the prefix concatenated as given, e.g. prefix "hero" reads
        /// "heroanchorx".
        /// </summary>
        public string X { get { return Item.Data.Get(Prefix + "anchorx").OrDefault(Default); } }
        public string Y { get { return Item.Data.Get(Prefix + "anchory").OrDefault(Default); } }

        public override string ToString()
        {
            return X + " " + Y;
        }
    }

    public static class OfDatastoreItemExtensions
    {
        public static void DeletePageSectionsThatNeedToBeDeleted<T>(this iOfItems<T> master, Action<double, string> logger, string module, string section) where T : OfItem
        {
            // Filled during the section pass so the page pass runs only after every stale section
            // is removed; a page id can appear more than once when several of its sections are
            // deleted.
            var pagesToCheckAfter = new ConcurrentBag<int>();

            // CLEAN UP FIRST
            var pageSectionsToDelete = master.WEBSITE.PagesAPI().Pages.Sections.All.Values.Where(p => p.Module.IsSameAs(module) && p.Section == section).ToArray();
            // Only sections whose Module matches via IsSameAs and whose Section is exactly equal
            // are visited; one is deleted when its SpidId no longer resolves to an item in this
            // collection.
            ActionExtensions.Process(pageSectionsToDelete, (double pct) =>
            {
                logger(pct, "Cleaning up Containers...");
            },
            (pageSection) =>
            {
                // What do they reference?
                if (!master.Get(pageSection.SpidId, out T? _))
                {
                    // The referenced item doesn't exist anymore, so its page is checked afterwards
                    pagesToCheckAfter.Add(pageSection.PageId);

                    // Go ahead and delete this, it is not need anymore
                    master.WEBSITE.PagesAPI().Pages.Sections.Delete(pageSection, out string _);
                }
            });

            // Now check the affected pages: pages without sections are deleted, the others are disabled
            ActionExtensions.Process(pagesToCheckAfter, (double pct) =>
            {
                logger(pct, "Deleting pages that are no longer needed...");
            },
            (pageId) =>
            {
                // A duplicate id whose page was already deleted on an earlier visit fails this
                // lookup and is skipped.
                if (master.WEBSITE.PagesAPI().Pages.Get(pageId, out Page? page))
                {
                    if (!page.PageSections.All.Any())
                    {
                        master.WEBSITE.PagesAPI().Pages.Delete(page, out string _);
                        return;
                    }

                    page.IsEnabled = false;
                }
            });
        }
    }

    public abstract class OfDatastorePublishableItems<T, TModel> : OfItems<T, TModel> where T : OfItem where TModel : OfItemModel<T>
    {
        public abstract string Module { get; }
        public abstract string Section { get; }

        public OfDatastorePublishableItems(iWebsite website, string datastoreName) : base(website, datastoreName) { }

        /// <summary>
        /// Probably should be overridden, but this should work for 99% of cases. Just make sure the IsEnabled field is correct.
        /// </summary>
        public virtual bool IsPublishable(T item)
        {
            return item.IsEnabled;
        }

        public virtual void Publish()
        {
            var logger = WEBSITE.SERVICE.GetLogger(this);
            Publish(logger.Important);
        }

        public virtual void Publish(Action<double, string> logger)
        {
            // Without a page id field configured, nothing is cleaned up or published, and the
            // logger gets a single 100% message.
            if(Datastore.PageSettings().IdField.IsEmpty())
            {
                logger(100, "Cannot publish because the datastores PageId field is not set.");
                return;
            }

            // The runtime type name feeds the log text, e.g. a subclass named Article logs
            // "Publishing Articles...".
            var name = GetType().Name;

            // clean up the old
            this.DeletePageSectionsThatNeedToBeDeleted(logger, Module, Section);

            // PUBLISH
            All.Values.Where(d => IsPublishable(d)).Process((double pct) =>
            {
                logger(pct, $"Publishing {name}s...");
            },
            (item) =>
            {
                // Only items passing IsPublishable reach here, and stale sections have already
                // been removed above; each item publishes the page of its underlying datastore
                // item.
                item.DatastoreItem.Page().Publish();
            });

            logger(100, $"{name}s Publishing Complete.");
        }
    }

    public static class CanadianCities
    {
        /// <summary>
        /// Parsed once from the embedded canadiancities.json resource and cached; the same List
        /// instance is returned on every access, so changes to it are seen by all callers.
        /// </summary>
        public static List<CanadianCity> All
        {
            get { return _All.Value; }
        }

        static List<CanadianCity> AllGetter()
        {
            var resource = Selmelio.Core.AssemblyExtensions.TextResource(Assembly.GetExecutingAssembly(), "Selmelio.Resources.Definitions.canadiancities.json");
            return JsonConvert.DeserializeObject<List<CanadianCity>>(resource);
        }


        public static List<Dictionary<string, string>> ToOptions()
        {
            // Builds a new list of option dictionaries on each call.
            return All.Select(c => c.ToOption()).ToList();
        }

        static Lazy<List<CanadianCity>> _All { get; } = ApplicationExtensions.GetLazy<List<CanadianCity>>(() => { return AllGetter(); });
    }

    public class CanadianCity : iSerializable
    {
        #region Json Deserialization Properties
        [JsonProperty("city")]
        public string Name { get; set; }

        [JsonProperty("admin")]
        public string Province { get; set; }

        /// <summary>
        /// Finds the first Canadian province whose Name IsSameAs the stored Province and falls back
        /// to string.Empty through OrDefault when none matches.
        /// </summary>
        public string ProvinceCode { get { return (Provinces.Canadian.Values.FirstOrDefault(p => p.Name.IsSameAs(Province))?.Code).OrDefault(string.Empty); } }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("population")]
        public long Population { get; set; }

        [JsonProperty("iso2")]
        public string CountryCode { get; set; }

        [JsonProperty("lat")]
        public string Latitude { get; set; }

        [JsonProperty("lng")]
        public string Longitude { get; set; }

        [JsonProperty("population_proper")]
        public long PopulationProper { get; set; }
        #endregion

        public Dictionary<string, string> ToOption()
        {
            // The label joins city and province name, e.g. "Halifax, Nova Scotia", while the value
            // is the city name alone, so two cities with the same name share a value.
            return new Dictionary<string, string>()
            {
                { "label", Name + ", " + this.Province },
                { "value", Name },
                { "province", ProvinceCode },
                { "country", CountryCode }
            };
        }
    }


    public static class CanadianPostalCodes
    {
        /// <summary>
        /// Parsed once from canadianpostalcodes.json and wrapped read-only, so callers cannot add
        /// or remove codes, though each element's properties stay settable.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<CanadianPostalCode> All
        {
            get { return _All.Value; }
        }

        static System.Collections.ObjectModel.ReadOnlyCollection<CanadianPostalCode> AllGetter()
        {
            var resource = Selmelio.Core.AssemblyExtensions.TextResource(Assembly.GetExecutingAssembly(), "Selmelio.Resources.Definitions.canadianpostalcodes.json");
            var data = JsonConvert.DeserializeObject<List<CanadianPostalCode>>(resource);
            // ReadOnlyCollection throws ArgumentNullException if the resource deserializes to
            // null.
            return new System.Collections.ObjectModel.ReadOnlyCollection<CanadianPostalCode>(data);
        }

        public static List<Dictionary<string, string>> ToOptions()
        {
            return All.Select(c => c.ToOption()).ToList();
        }

        static Lazy<System.Collections.ObjectModel.ReadOnlyCollection<CanadianPostalCode>> _All { get; } = ApplicationExtensions.GetLazy<System.Collections.ObjectModel.ReadOnlyCollection<CanadianPostalCode>>(AllGetter);
    }

    public class CanadianPostalCode : iSerializable
    {
        #region Json Deserialization Properties
        [JsonProperty("country")]
        public string CountryCode { get; set; }

        [JsonProperty("postalcode")]
        public string PostalCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("province")]
        public string ProvinceCode { get; set; }

        [JsonIgnore]
        public Province? Province { get { return Provinces.ToProvince(ProvinceCode); } }

        [JsonProperty("lat")]
        public string Lat { get; set; }

        [JsonProperty("lng")]
        public string Lng { get; set; }
        #endregion

        public override string ToString()
        {
            return $"City={City}, PostalCode={PostalCode}, ProvinceCode={ProvinceCode}, Lat={Lat}, Lng={Lng}";
        }

        public Dictionary<string, string> ToOption()
        {
            return new Dictionary<string, string>()
            {
                { "label", $"{PostalCode}: {City}, {Province?.Name}" },
                { "value", PostalCode },
                { "city", City },
                { "province", ProvinceCode },
                { "country", CountryCode }
            };
        }
    }
}

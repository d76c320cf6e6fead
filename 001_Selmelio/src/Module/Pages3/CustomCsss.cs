/*
 * Manages the custom-css items and joins their CSS into one string per screen size. Each of the
 * four methods scans every item and skips those whose block for that size is empty. For each
 * remaining item it appends a marker comment naming the item id, followed by the block itself.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using System.Linq;
using System.Text;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// A class to manage the items for the custom-css datastore.
    /// </summary>
    public class CustomCsss : OfItems<CustomCss, CustomCss.Model>
    {
        private API API { get; }
        public CustomCsss(API api) : base(api.WEBSITE, CustomCss.Spid)
        {
            API = api;
        }

        public override CustomCss CreateInstance(DatastoreItem item)
        {
            return new CustomCss(item);
        }

        public string Common()
        {
            var s = new StringBuilder();

            // Entries are appended with no separator, in the order All.Values yields them; the
            // marker for the common block reads differently from the markers for the three sizes.
            foreach (var entry in All.Values.Where(item => !item.Common.IsEmpty()).ToArray())
            {
                s.Append($"/* Css Entry {entry.Id} - Common */").Append(entry.Common);
            }
            // Returns an empty string when no item has common CSS.
            return s.ToString();
        }
        public string Small()
        {
            var s = new StringBuilder();

            foreach (var entry in All.Values.Where(item => !item.Small.IsEmpty()).ToArray())
            {
                // Example: if items 3 and 7 both have small CSS, the result is item 3's marker and
                // block followed by item 7's marker and block.
                s.Append($"/* Custom Css Entry {entry.Id} */").Append(entry.Small);
            }
            return s.ToString();
        }
        public string Medium()
        {
            var s = new StringBuilder();

            foreach (var entry in All.Values.Where(item => !item.Medium.IsEmpty()).ToArray())
            {
                s.Append($"/* Custom Css Entry {entry.Id} */").Append(entry.Medium);
            }
            return s.ToString();
        }
        public string Large()
        {
            var s = new StringBuilder();
            foreach (var entry in All.Values.Where(item => !item.Large.IsEmpty()).ToArray())
            {
                s.Append($"/* Custom Css Entry {entry.Id} */").Append(entry.Large);
            }
            return s.ToString();
        }
    }
}

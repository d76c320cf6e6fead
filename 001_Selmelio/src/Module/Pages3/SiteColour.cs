using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Represents a single site colour.
    /// </summary>
    public class SiteColour : OfItem
    {
        /// <summary>
        /// Datastore spid; SiteColours uses it to load the collection.
        /// </summary>
        public const string Spid = "site-color";


        public SiteColour(DatastoreItem item) : base(item)
        {
        }
    }
}

/*
 * Exposes the site-color datastore items as SiteColour objects through the inherited collection,
 * adding only the item factory.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    public class SiteColours : OfItems<SiteColour>
    {
        private API API { get; }
        public SiteColours(API api) : base(api.WEBSITE, SiteColour.Spid)
        {
            API = api;
        }

        public override SiteColour CreateInstance(DatastoreItem item)
        {
            return new SiteColour(item);
        }
    }
}

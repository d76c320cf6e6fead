/*
 * Holds the IP address entries stored under APIKeyIpAddress.Spid for the API's website. It wraps
 * each datastore item as an APIKeyIpAddress and keeps a lookup group that indexes the entries by
 * the id of the key that owns them.
 */
using Selmelio.Database;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.APIServer
{
    public class APIKeysIpAddresses : OfItems<APIKeyIpAddress, APIKeyIpAddress.Model>
    {
        public APIKeysIpAddresses(API api) : base(api.WEBSITE, APIKeyIpAddress.Spid) 
        { 
            ByAPIKeyId = Lookups.CreateGroup(i => i.APIKeyId);
        }

        public override APIKeyIpAddress CreateInstance(DatastoreItem datastoreItem)
        {
            return new APIKeyIpAddress(datastoreItem);
        }

        public OfItemsLookupGroup<int> ByAPIKeyId { get; }
    }
}

/*
 * Lists the IP addresses attached to one API key, drawn from the shared key-address collection
 * grouped by key id, and indexes them by each entry's Name so that an address check is a single
 * lookup.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Selmelio.Database.Collections;

using System.Linq;

namespace Selmelio.Module.APIServer
{
	public class APIKeyIpAddresses : OfItemChildren<APIKey, APIKeyIpAddress, APIKeyIpAddress.Model>
	{
		public APIKeyIpAddresses(APIKey parent)
			: base(parent, parent.WEBSITE.APIServerAPI().APIKeys.IpAddresses, Log.APIKeyIdKey, parent.WEBSITE.APIServerAPI().APIKeys.IpAddresses.ByAPIKeyId)
		{
			ByIpAddress = Lookups.Create(i => i.Name);
		}

		private OfItemsLookup<string> ByIpAddress { get; }

		internal bool IsAuthorized(string ipAddress, out string errorMessage)
		{
			// Whitelist admits only listed addresses; every other mode blocks the listed addresses
			// and admits the rest, so an empty list admits everything.
			if (Parent.IpAddressAccessMode == AccessModes.Whitelist)
			{
				if (ByIpAddress.ContainsKey(ipAddress))
				{ errorMessage = null; return true; }
				errorMessage = $@"The ip address [{ipAddress}] is not on this API key's ip address whitelist.";
				return false;
			}
			if (ByIpAddress.ContainsKey(ipAddress))
			{ errorMessage = $@"The ip address [{ipAddress}] is blocked from using this API key."; return false; }
			errorMessage = null;
			return true;
		}
	}
}

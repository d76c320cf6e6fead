/*
 * Fetches the client VPN configuration by GET, using either a given client key or the ClientApiKey
 * stored in Settings.
 */
using Selmelio.Core;
using PlcServer.ObjectModel;

namespace PlcServer
{
	public class GetVPNConfigRequest : Request<Response<VPNConfigResponse>>
	{
		public GetVPNConfigRequest(API api, string apiKey) : base(api, "client/vpn/config", apiKey)
		{
			Method = Curl.Methods.GET;

			IsDebugEnabled = false;
		}

		public GetVPNConfigRequest(API api) : this(api, api.Settings.ClientApiKey)
		{
		}
	}
}

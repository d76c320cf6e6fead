/*
 * Fetches one press from the legacy portal by GET, passing the press id as the linkid query value.
 */
using Selmelio.Core.APIs;
using PlcServer.ObjectModel;

namespace PlcServer
{
	public class GetPress : LegacyRequest<LegacyResponse<ObjectModel.Press>>
	{
		public GetPress(string apiKey, int pressId) : base("press", apiKey)
		{
			Method = Selmelio.Core.Curl.Methods.GET;

			IsDebugEnabled = false;

			AddToQueryString("linkid", pressId);
		}
	}
}

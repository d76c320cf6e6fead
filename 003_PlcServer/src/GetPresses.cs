/*
 * Fetches the account's press list from the legacy portal by GET and expects an array in data.
 */
using Selmelio.Core.APIs;
using PlcServer.ObjectModel;

namespace PlcServer
{
	public class GetPresses : LegacyRequest<LegacyResponse<ObjectModel.Press[]>>
	{
		public GetPresses(string apiKey) : base("presses", apiKey)
		{
			Method = Selmelio.Core.Curl.Methods.GET;

			IsDebugEnabled = false;
		}
	}
}

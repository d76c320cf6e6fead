/*
 * Posts a batch of messages to the client press-messages route with two credentials: a bearer
 * token from the given key and an X-Client-Authorization header holding the stored client key.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using PlcServer.ObjectModel;

namespace PlcServer
{
	public class MessagesSender : Request<Response>
	{
		public MessagesSender(API api, string apiKey, ObjectModel.Message[] data) : base(api, "client/press/messages", apiKey)
		{
			API = api;

			Method = Curl.Methods.POST;

			IsDebugEnabled = false;

			Data = data;
		}

		[JsonIgnore]
		private API API { get; }

		private ObjectModel.Message[] Data { get; }

		protected override void AddHeaders(Curl curl)
		{
			base.AddHeaders(curl);

			curl.AddHeader("X-Client-Authorization", API.Settings.ClientApiKey);
		}

		protected override string ToJson()
		{
			return JsonConvert.SerializeObject(Data, GetSerializerSettings());
		}
	}
}

/*
 * Base for calls to the service API: the path is appended to the fixed base URL, the body is JSON,
 * and each call sends the key as a bearer token. Path and ApiKey are kept out of the serialized
 * JSON.
 */
using Selmelio.Core.APIs;
using Newtonsoft.Json;
using IResult = Selmelio.Core.APIs.IResult;

namespace PlcServer
{
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public abstract class Request<T> : BaseRequest<T> where T : class, IResult
	{
		public Request(API api, string path, string apiKey) : base("https://api.service.example/api/")
		{
			Path = path;

			ContentType = "application/json";

			ApiKey = apiKey;
		}

		[JsonIgnore]
		protected string Path { get; }

		[JsonIgnore]
		protected string ApiKey { get; }

		protected override void AddHeaders(Selmelio.Core.Curl curl)
		{
			curl.AddBearerToken(ApiKey);
		}

		protected override string GetUrlPath()
		{
			return Path;
		}
	}
}

using Selmelio.Core;
using Selmelio.Core.APIs;
using Newtonsoft.Json;
using IResult = Selmelio.Core.APIs.IResult;

namespace PlcServer
{
	/// <summary>
	/// Base for legacy portal calls. The route goes in the "action" query value as "draririx-api-"
	/// plus the path, and the URL path stays empty.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public abstract class LegacyRequest<T> : BaseRequest<T> where T : class, IResult
	{
		public LegacyRequest(string path, string apiKey) : base("https://portal.example/remote")
		{
			ContentType = "application/json";

			ApiKey = apiKey;

			AddToQueryString("action", "draririx-api-" + path);

			base.IsDebugEnabled = true;
		}

		[JsonIgnore]
		protected string ApiKey { get; }

		protected override void AddHeaders(Curl curl)
		{
			curl.AddBearerToken(ApiKey);
		}

		protected override string GetUrlPath()
		{
			return string.Empty;
		}
	}
}

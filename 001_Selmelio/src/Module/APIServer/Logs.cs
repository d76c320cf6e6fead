/*
 * Stores one log row per API request event, grouped by API key id; each key's logs are a child
 * view over that shared collection, highest Id first. Rows are built from a request's action, key,
 * IP address, time and error message.
 */
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

using System;
using System.Linq;
using Selmelio.Database.Collections;

namespace Selmelio.Module.APIServer
{
	public class Logs : OfItems<Log, Log.Model>
	{
		internal Logs(API api) : base(api.WEBSITE, "apiserver-logs")
		{
			ByAPIKeyId = Lookups.CreateGroup(i => i.APIKeyId);
		}

		internal OfItemsLookupGroup<int> ByAPIKeyId { get; }

		public override Log CreateInstance(DatastoreItem datastoreItem)
		{
			return new Log(datastoreItem);
		}

	}

	public class Log : Sitepages.CMS.OfItem
	{
		internal const string Spid = "apiserver-logs";
		internal const string APIKeyIdKey = "apikeyid";

		internal Log(DatastoreItem datastoreItem) : base(datastoreItem)
		{
		}

		public string Action => Data.Get("action");
		/// <summary>
		/// This is the key id column that the APIKeyLogs child view groups by.
		/// </summary>
		public int APIKeyId => Data.Get<int>(APIKeyIdKey);
		public string IpAddress => Data.Get("ip");
		public DateTime Date => Data.Get<DateTime>("dateadded");
		public string ErrorMessage => Data.Get("errormessage");

		public class Model : OfItemData<Log>
		{

			internal Model(APIRequest req)
			{
				Action = req.Action;
				// Null when the request has no resolved key, as after a failed token check.
				APIKeyId = req.APIKey?.Id;
				IpAddress = req.IpAddress;
				// Local server time, not UTC.
				Date = DateTime.Now;
				ErrorMessage = req.ErrorMessage;
			}


			[JsonProperty("action")]
			public string Action { get; set; }
			[JsonProperty(APIKeyIdKey)]
			public int? APIKeyId { get; set; }
			[JsonProperty("ip")]
			public string IpAddress { get; set; }
			[JsonProperty("dateadded")]
			public DateTime? Date { get; set; }
			[JsonProperty("errormessage")]
			public string ErrorMessage { get; set; }

		}
	}
	public class APIKeyLogs : OfItemChildren<APIKey, Logs, Log, Log.Model>
	{
		public APIKeyLogs(APIKey apiKey) : base(apiKey, apiKey.WEBSITE.APIServerAPI().Logs, i => i.ByAPIKeyId, Log.APIKeyIdKey) { }

		public override Log[] OrderedGetter()
		{
			// Highest Id first.
			return All.OrderByDescending(i => i.Id).ToArray();
		}

		public void Add(APIRequest req, string text)
		{
			// Created at once rather than queued, with the text stored as the error message.
			Create(new Log.Model(req) { ErrorMessage = text });
		}

	}


}

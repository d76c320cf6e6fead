/*
 * Wraps one stored press item and writes its last pulse time and API key straight to that item.
 * GetAPIKey returns the stored key when there is one. Otherwise it asks the legacy portal using
 * the account key, stores the answer and returns it, so later calls skip the request.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Threading.Tasks;

namespace PlcServer
{
	public class Press : OfItem
	{
		public const string TableName = "plcserverpresses";

		public Press(DatastoreItem item) : base(item)
		{
		}

		public API API => WEBSITE.PlcServerAPI();

		/// <summary>
		/// Press id 12 gives the name P12.
		/// </summary>
		public override string Name => $"P{PressId}";

		public int PressId => Data.Get<int>("pressid");

		public DateTime LastPulse
		{
			get => Data.Get<DateTime>("lastpulse");

			set => Data.Update("lastpulse", value);
		}

		public string? APIKey
		{
			get => Data.Get("apikey");

			set => Data.Update("apikey", value);
		}

		/// <summary>
		/// A failed lookup returns the error text and leaves the stored key unchanged.
		/// </summary>
		internal async Task<AsyncResult<string?>> GetAPIKey()
		{
			if (!APIKey.IsEmpty())
			{
				return new AsyncResult<string?>(APIKey).AsSuccessful(APIKey);
			}

			var request = new GetPress(API.Settings.AccountApiKey, PressId);

			var response = await request.ExecuteAsync();

			if (!response)
			{
				return new AsyncResult<string?>(response.ErrorMessage);
			}

			APIKey = response.Data.data.APIKey;

			return new AsyncResult<string?>(response.Data.data.APIKey).AsSuccessful(response.Data.data.APIKey);
		}

		public class Model : OfItemData<Press>
		{
			public Model()
			{

			}

			public Model(int pressId)
			{
				PressId = pressId;
			}

			public int? PressId { get; set; }

			public string? APIKey { get; set; }

			public override bool IsJsonPropertyEnabled() => false;
		}
	}
}

/*
 * Records site visitors by cookie. Visitors.Track builds a Visitor.Model from the request,
 * skipping bot user agents and local addresses, then looks the cookie up in the database-backed
 * collection. It updates an existing Visitor or creates one with first-referer and first-visit
 * data, and in both cases records a visit through that visitor's VisitorVisits. A request without
 * the cookie gets an id from an in-memory map keyed by IP plus user agent, so repeat requests from
 * the same pair reuse one generated id while the process runs. Visitor can also render its visits
 * as an HTML history table.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Text;

namespace Selmelio.Module.Pages3
{

	public class Visitor : Selmelio.Sitepages.CMS.DbItem
	{
		public const string Spid = "pages3-visitors";
		internal const string TableName = "pages3visitors";

		/// <summary>
		/// The visit collection is created on first access to Visits.
		/// </summary>
		public Visitor(Record item) : base(item)
		{
			_Visits = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(() => new VisitorVisits(this));
			CustomData = new DatastoreItemCustomData(item);
		}

		public override string Name => Cookie;
		public string Cookie => Data.Get("name");
		public string IpAddress
		{
			get => Data.Get("ip");
			private set => Data.Update("ip", value);
		}
		public DatastoreItemCustomData CustomData { get; }
		public string? FirstReferer => Data.Get("firstreferer");

		public DateTime FirstVisit => Data.Get<DateTime>("dateadded");
		public DateTime LastVisit
		{
			get => Data.Get<DateTime>("lastvisit");
			private set => Data.Update("lastvisit", value.ToDatabaseDateTime());
		}

		/// <summary>
		/// The IP is overwritten only with a non-empty, different value. LastVisit is set to the
		/// current time only when the model's LastVisit is later than the stored one.
		/// </summary>
		internal void Update(Model model)
		{
			if (model.IpAddress.NotEmpty() && this.IpAddress != model.IpAddress)
				this.IpAddress = model.IpAddress;
			if (model.LastVisit != null && model.LastVisit > this.LastVisit)
				this.LastVisit = DateTime.Now;
		}

		public class Model : DbItemData<Visitor>
		{
			[JsonProperty("name")]
			public string Cookie { get; set; }
			[JsonProperty("ip")]
			public string IpAddress { get; set; }
			[JsonProperty("lastvisit")]
			public DateTime? LastVisit { get; set; }
			[JsonProperty("firstreferer")]
			public string FirstReferer { get; set; }
			[JsonProperty("dateadded")]
			public DateTime? FirstVisit { get; set; }

			/// <summary>
			/// Setting this true lets requests from the address prefixes tested in IsLocal be
			/// tracked.
			/// </summary>
			public static bool DisableLocalIpChecking { get; set; } = false;

			private static readonly string[] Bots = new string[] {
					"Googlebot","MSNBOT", "bing", "googleimageproxy","baidu","spider","yahoo","crawler","bot","scanner","facebook","Qwantify","petalbot","spider","spyder","facebookexternalhit","Go-http-client"
			};
			/// <summary>
			/// Returns false with a null model for bots and local addresses. Otherwise the model
			/// gets the cookie id, which may append a response cookie, plus the IP and the current
			/// time.
			/// </summary>
			public static bool TryGet(HttpContext? context, out Model model)
			{
				var ipAddress = context.GetIpAddress();
				if (IsBot(context) || IsLocal(ipAddress))
				{
					model = null;
					return false;
				}

				model = new Model()
				{
					Cookie = GetOrSetCookie(context, ipAddress),
					IpAddress = ipAddress,
					LastVisit = DateTime.Now
				};

				return true;
			}
			private static bool IsLocal(string ip)
			{
				if (DisableLocalIpChecking)
					return false;
				return ip.StartsWith("127.")||ip.StartsWith("10.0") || ip.StartsWith("192.168.");
			}

			/// <summary>
			/// A listed substring anywhere in the user agent matches, ignoring case, so any agent
			/// containing "Bot" matches "bot". An empty user agent is never treated as a bot.
			/// </summary>
			private static bool IsBot(HttpContext? context)
			{
				var agent = context.Request.GetUserAgent();
				if (agent.IsEmpty())
					return false;

				return Bots.Any(b => agent.Contains(b, StringComparison.OrdinalIgnoreCase));
			}
			private static string GetOrSetCookie(HttpContext? context, string ip)
			{
				//try to find the sitepages visitor cookie - NEVER depend on secondary cookies!
				var existing = context.Request.Cookies[CookieKey];
				if (existing != null)
					return existing;

				//presistent guid based on ip+ua
				var key = GetRuntimeMemoryKeyFrom(context, ip);
				// A new id is 24 random characters followed by the current tick count, remembered
				// under the IP and user-agent key.
				if (!RuntimeIpAddressMemory.TryGetValue(key, out var guid))
				{
					guid = StringExtensions.RandomString(24) + DateTime.Now.Ticks.ToString();
					RuntimeIpAddressMemory.TryAdd(key, guid);
				}

				// The cookie is appended even when the id came from memory, and it expires
				// CookieExpiryInDays days from now.
				context.Response.Cookies.Append(CookieKey, guid, new CookieOptions() { Expires = DateTime.Now.AddDays(CookieExpiryInDays) });
				return guid;
			}

			private static string GetRuntimeMemoryKeyFrom(HttpContext? context, string ip)
			{
				// Works with a null context, and a missing user agent adds an empty string, so the
				// key is then just the IP.
				return ip + (context?.Request.GetUserAgent()).OrDefault(string.Empty);
			}
		}

		private Lazy<VisitorVisits> _Visits { get; }
		public VisitorVisits Visits => _Visits.Value;



		/// <summary>
		/// Returns an empty string when there are no visits; otherwise it builds one table row per
		/// visit in id order. Referer, serialized query string and URL are HTML-encoded; the date
		/// is not.
		/// </summary>
		public string GetBrowsingHistoryHtml()
		{
			var all = Visits.Get();
			if (all.Length == 0)
				return string.Empty;

			var sb = new StringBuilder($"<h1>Visitor Browsing History</h1>"
				+ $"<h3>Visitor #{this.Id}</h3>"
				+ "<table border=\"1\"><thead><tr><th>Date/Time</th><th>From</th><th>Page</th></tr></thead><tbody>");

			foreach (var at in all)
				sb.Append("<tr><td>").Append(at.Date).Append("</td>")
					.Append("<td>").Append(System.Net.WebUtility.HtmlEncode(at.Referer) + "<br />" + System.Net.WebUtility.HtmlEncode(JsonConvert.SerializeObject(at.QueryString))).Append("</td>")
					.Append("<td>").Append(System.Net.WebUtility.HtmlEncode(at.Url)).Append("</td></tr>");

			return sb.Append("</tbody></table>").ToString();
		}

		internal static readonly ItemConfiguration<Visitor> ItemConfiguration = new ItemConfiguration<Visitor>(v => v.Id, v => Spid, v => v.Name);
		public const string CookieKey = "afpv";
		public const int CookieExpiryInDays = 730;
		/// <summary>
		/// Shared by every request in the process; this class only ever adds entries to it.
		/// </summary>
		private static ConcurrentDictionary<string, string> RuntimeIpAddressMemory { get; } = new ConcurrentDictionary<string, string>();
	}

	public class Visitors : DbItems<Visitor, Visitor.Model>
	{
		internal DbItems<Visitor, Visitor.Model>.DbItemsLookup<string> ByCookie { get; }
		private API API { get; }

		public Visitors(API api) : base(api.WEBSITE.DATABASE.AdoDatabase, "pages3visitors")
		{
			API = api;
			ByCookie = Lookups.Create<string>("name");
			_IpAddresses = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(() => new VisitorsIpAddresses(this.API));
			_Visits = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(() => new VisitorsVisits(this.API.WEBSITE));
		}

		private Lazy<VisitorsIpAddresses> _IpAddresses { get; }
		public VisitorsIpAddresses IpAddresses => _IpAddresses.Value;

		private Lazy<VisitorsVisits> _Visits { get; }
		public VisitorsVisits Visits => _Visits.Value;

		public override Visitor CreateInstance(Record datastoreItem) => new Visitor(datastoreItem);

		/// <summary>
		/// Returns without recording anything when tracking is disabled in settings or TryGet
		/// rejects the request.
		/// </summary>
		public void Track(HttpContext? context, string url = null)
		{
			if (!API.Settings.IsVisitorTrackingEnabled)
				return;

			Visitor.Model model;
			if (!Visitor.Model.TryGet(context, out model))
				return;

			//.Cookie is unique index in db, must always fetch and NEVER assume not exists
			if (this.ByCookie.TryGetValue(model.Cookie, out var visitor))
			{
				visitor.Visits.Track(context, url);
				visitor.Update(model);
			}
			else
			{
				// The referer is captured only when a visitor record is first created.
				model.FirstReferer = context == null ? null : (string)context.Request.Headers["Referer"];
				model.FirstVisit = DateTime.Now;

				// A first visit is recorded only when Create succeeds.
				var ar = this.Create(model);
				if (ar)
					ar.Data.Visits.Track(context, url);
			}
		}
	}

}

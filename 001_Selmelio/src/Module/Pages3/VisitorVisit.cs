/*
 * Represents one stored page visit, exposing record fields and lazily parsing its query-string and
 * log JSON on first access. The nested Model builds a new visit from an HTTP request. TryGet
 * rejects the request when its path, query keys or values, referer or user agent contain any
 * StringExtensions.Baddies entry. It then fills the fields and classifies browser and OS by
 * ordered substring checks. The enums supply the integers stored in "browser" and "os".
 */
using Selmelio.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Sitepages.CMS;
using Selmelio.Database;
using Newtonsoft.Json;
using Selmelio.Database.Collections;
using Microsoft.AspNetCore.Http;


namespace Selmelio.Module.Pages3
{
	public class VisitorVisit : Selmelio.Sitepages.CMS.DbItem
	{
		public const string Spid = "pages3-visitors-visits";
		public const string VisitorIdKey = "visitorid";

		public VisitorVisit(Database.Record data) : base(data)
		{ 
			// Each value is parsed once per instance, when first read, and is not refreshed if the
			// record data changes afterwards.
			_QueryString = new Lazy<Dictionary<string, string>>(QueryStringGetter);
			_Log = new Lazy<VisitorVisitLog>(LogGetter);
		}

		public int VisitorId => Data.Get<int>(VisitorIdKey);
		public string IpAddress => Data.Get("ip");
		public DateTime Date => Data.Get<DateTime>("dateadded");
		public string Referer => Data.Get("referer");
		public string UserAgent => Data.Get("useragent");
		public string Url => Data.Get("url");

		private string QueryStringJson => Data.Get("querystring");

		private Lazy<Dictionary<string, string>> _QueryString;

		public Dictionary<string, string> QueryString => _QueryString.Value;

		private Dictionary<string, string> QueryStringGetter()
		{
			// Empty text or "{}" gives a new empty dictionary; there is no catch here, so
			// malformed JSON throws from the QueryString getter.
			if (QueryStringJson.IsEmpty() || QueryStringJson == "{}")
			{
				return new Dictionary<string, string>();
			}

			return JsonConvert.DeserializeObject<Dictionary<string, string>>(QueryStringJson);
		}

		public Browsers Browser => (Browsers)Data.Get<int>("browser");
		public OperatingSystems OperatingSystem => (OperatingSystems)Data.Get<int>("os");

		private string LogJson => Data.Get("logjson");

		private Lazy<VisitorVisitLog> _Log;

		public VisitorVisitLog Log => _Log.Value;

		private VisitorVisitLog LogGetter()
		{
			if (LogJson.IsEmpty() || LogJson == "{}")
			{
				return new VisitorVisitLog();
			}

			// Unlike the query string, malformed log JSON falls back to an empty log.
			try
			{ 
				return JsonConvert.DeserializeObject<VisitorVisitLog>(LogJson);
			}
			catch 
			{
				return new VisitorVisitLog();
			}
		}

		public class Model : DbItemData<VisitorVisit>
		{
			public Model(Visitor visitor)
			{
				VisitorId = visitor.Id;
			}

			[JsonProperty("visitorid")]
			public int VisitorId { get; }

			[JsonProperty("ip")]
			public string IpAddress { get; set; }

			[JsonProperty("dateadded")]
			public DateTime? Date { get; set; }

			[JsonProperty("referer")]
			public string Referer { get; set; }

			[JsonProperty("useragent")]
			public string UserAgent { get; set; }

			[JsonProperty("url")]
			public string Url { get; set; }

			[JsonProperty("browser")]
			public Browsers? Browser { get; set; }

			[JsonProperty("os")]
			public OperatingSystems? OperatingSystem { get; set; }

			[JsonProperty("querystring")]
			public string QueryStringJson { get; set; }

			[JsonIgnore]
			public Dictionary<string, string> QueryString 
			{
				set 
				{
					// A null or empty dictionary is stored as null rather than "{}".
					if (value == null || value.Count == 0)
					{
						QueryStringJson = null;
						return;
					}

					QueryStringJson = JsonConvert.SerializeObject(value);
				}
			}

			[JsonProperty("logjson")]
			public string LogsJson { get; set; }

			[JsonIgnore]
			private VisitorVisitLog _Log;

			[JsonIgnore]
			public VisitorVisitLog Log 
			{ 
				get => _Log;
				set 
				{
					// Only assignment re-serializes; later edits to the same log object don't
					// reach LogsJson until Log is set again.
					_Log = value;

					if (value == null)
					{
						LogsJson = null;
						return;
					}

					LogsJson = JsonConvert.SerializeObject(value);
				}
			}

			public static bool TryGet(Visitor visitor, HttpContext context, out Model model)
			{
				if (context?.Request == null)
				{
					model = null;
					return false;
				}

				// Each check is a case-insensitive substring match against every Baddies entry; a
				// single hit rejects the whole visit with model null.
				if (!context.Request.Path.ToString().IsEmpty() && StringExtensions.Baddies.Any(baddie => context.Request.Path.ToString().Contains(baddie, StringComparison.OrdinalIgnoreCase)))
				{
					model = null;
					return false;
				}

				var queryString = context.GetQueryString();

				if (queryString.Count > 0)
				{
					if (StringExtensions.Baddies.Any(baddie => queryString.Keys.Any(k => k.Contains(baddie, StringComparison.OrdinalIgnoreCase))))
					{
						model = null;
						return false;
					}

					// Null query values are skipped rather than matched.
					if (StringExtensions.Baddies.Any(baddie => queryString.Values.Any(k => k != null && k.Contains(baddie, StringComparison.OrdinalIgnoreCase))))
					{
						model = null;
						return false;
					}
				}

				string referer = context.Request.Headers["Referer"];

				if (!referer.IsEmpty() && StringExtensions.Baddies.Any(baddie => referer.Contains(baddie, StringComparison.OrdinalIgnoreCase)))
				{
					model = null;
					return false;
				}

				var userAgent = context.Request.GetUserAgent();

				if (!userAgent.IsEmpty() && StringExtensions.Baddies.Any(baddie => userAgent.Contains(baddie, StringComparison.OrdinalIgnoreCase)))
				{
					model = null;
					return false;
				}

				// Date is local server time from DateTime.Now.
				model = new Model(visitor)
				{
					Date = DateTime.Now,
					IpAddress = context.GetIpAddress(),
					Referer = referer,
					UserAgent = userAgent,
					Url = context.Request.Path,
					Browser = DetectBrowser(userAgent),
					OperatingSystem = DetectOperatingSystem(userAgent),
					QueryString = queryString
				};

				return model.IpAddress != "0.0.0.0" || !model.Referer.IsEmpty() || !model.UserAgent.IsEmpty();
			}

			private static Browsers? DetectBrowser(string userAgent)
			{
				if (userAgent.IsEmpty())
				{
					return null;
				}

				// Order matters: Edge user agents also contain "Chrome" and "Safari", and Chrome's
				// contains "Safari", so the more specific tokens are tested first; only "Edg/" is
				// matched case-sensitively.
				if (userAgent.Contains("Edg/"))
				{
					return Browsers.Edge;
				}

				if (userAgent.Contains("SamsungBrowser", StringComparison.OrdinalIgnoreCase))
				{
					return Browsers.Samsung;
				}

				if (userAgent.Contains("Brave", StringComparison.OrdinalIgnoreCase))
				{
					return Browsers.Brave;
				}

				if (userAgent.Contains("opera", StringComparison.OrdinalIgnoreCase))
				{
					return Browsers.Opera;
				}

				if (userAgent.Contains("chrome", StringComparison.OrdinalIgnoreCase))
				{
					return Browsers.Chrome;
				}

				if (userAgent.Contains("safari", StringComparison.OrdinalIgnoreCase))
				{
					return Browsers.Safari;
				}

				if (userAgent.Contains("firefox", StringComparison.OrdinalIgnoreCase))
				{
					return Browsers.Firefox;
				}

				return Browsers.Other;
			}

			private static OperatingSystems? DetectOperatingSystem(string userAgent)
			{
				if (userAgent.IsEmpty())
				{
					return null;
				}

				// Order decides overlaps: iPhone and iPad agents contain "Mac OS", and Android
				// agents contain "Linux", so those are tested before the broader tokens.
				if (userAgent.Contains("windows", StringComparison.OrdinalIgnoreCase))
				{
					return OperatingSystems.Windows;
				}

				if (userAgent.Contains("iphone", StringComparison.OrdinalIgnoreCase))
				{
					return OperatingSystems.Iphone;
				}

				if (userAgent.Contains("ipad", StringComparison.OrdinalIgnoreCase))
				{
					return OperatingSystems.Ipad;
				}

				if (userAgent.Contains("mac os", StringComparison.OrdinalIgnoreCase))
				{
					return OperatingSystems.MacOS;
				}

				if (userAgent.Contains("android", StringComparison.OrdinalIgnoreCase))
				{
					return OperatingSystems.Android;
				}

				if (userAgent.Contains("linux", StringComparison.OrdinalIgnoreCase))
				{
					return OperatingSystems.Linux;
				}

				return OperatingSystems.Other;
			}
		}

		/// <summary>
		/// Values are stored as their integers, so reordering or inserting members changes how
		/// existing records read back; the same holds for OperatingSystems.
		/// </summary>
		public enum Browsers
		{
			Other,
			Chrome,
			Edge,
			Firefox,
			Safari,
			InternetExplorer,
			Opera,
			Brave,
			Samsung
		}

		public enum OperatingSystems
		{
			Other,
			Windows,
			MacOS,
			Android,
			Iphone,
			Ipad,
			Linux
		}
	}
}

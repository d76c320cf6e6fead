/*
 * Wraps a stored redirect item, exposing its source URL, target URL and HTTP status, and decides
 * whether the redirect can be applied. The nested Model carries the same fields for creation.
 * GetCreateInput builds the form, and ReceiveInput turns the submitted request into a Model or an
 * error message.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
	public class Redirect : OfItem
	{
		public const string Spid = "web-config-redirects";
		public const string NamePrefix = "WebConfigModuleCustomRedirect_";

		public Redirect(DatastoreItem item) : base(item) { }

		/// <summary>
		/// The name is derived from the item id with a fixed prefix, so it is not stored.
		/// </summary>
		public override string Name => NamePrefix + Id;
		public string From {
			get => Data.Get("fromurl");
			set => DatastoreItem.Update("fromurl", value);
		}
		public string To {
			get => Data.Get("tourl");
			set => DatastoreItem.Update("tourl", value);
		}
		public int HttpStatusCode {
			// With no stored status the redirect is treated as a 301.
			get => Data.Get<int>("statuscode").OrDefault(301);
			set => DatastoreItem.Update("statuscode", value);
		}

		public bool IsValid()
		{
			if (!IsEnabled) {
				return false;
			}
			if (To.IsEmpty()) {
				return false;
			}
			// Only 3xx codes pass, so 302 is accepted, while 200 or 404 makes the redirect invalid
			// even when it is enabled and has a target.
			if (HttpStatusCode < 300 || HttpStatusCode > 399) {
				return false;
			}

			return true;
		}

		public class Model : OfItemData<Redirect>
		{
			[JsonProperty("name")]
			public string Name { get; set; }

			[JsonProperty("active")]
			public bool? IsEnabled { get; set; }

			[JsonProperty("fromurl")]
			public string From { get; set; }

			[JsonProperty("tourl")]
			public string To { get; set; }

			[JsonProperty("statuscode")]
			public HttpStatusCode? StatusCode { get; set; }

			public static Input GetCreateInput()
			{
				var input = new Input {
					Title = "Create a Redirect",
					Width = 1000,
					Type = Input.Types.Half,
					Body = "<h1>WARNING:</h1><p>This function has the potential to cause your instance to crash and fail to boot up if there are any invalid or unexpected characters entered.</p>"
				};

				input.AddField("Url From (example: /an-old/page/)", InputFieldTypes.Text, "from");
				input.AddField("Url To (example: /a-new/page/)", InputFieldTypes.Text, "to");

				var statusCode = input.AddField("Status Code", InputFieldTypes.Select, "statuscode", "301");
				// The options list the enum entries whose key falls between 300 and 399, each
				// labelled by name and key. The select starts at 301.
				foreach (var kvp in StringExtensions.ToEnumDictionary<HttpStatusCode>().Where(p => p.Key.IsBetween(300, 399))) {
					statusCode.AddOption($"{kvp.Value} ({kvp.Key})", kvp.Key.ToString());
				}

				return input;
			}

			public static bool ReceiveInput(ArgyleFoxRequest req, out Model data, out string errorMessage)
			{
				data = new Model {
					IsEnabled = true,
					From = req.P("from"),
					To = req.P("to"),
					StatusCode = (HttpStatusCode)req.PInt("statuscode")
				};

				// Sources beginning with /cms/ or /remote/ are refused with the same message. Any
				// other source is accepted, and every new redirect is enabled.
				if (data.From.StartsWith("/cms/")) {
					errorMessage = "Invalid from address";
					return false;
				}

				if (data.From.StartsWith("/remote/")) {
					errorMessage = "Invalid from address";
					return false;
				}

				errorMessage = null;
				return true;
			}
		}
	}
}

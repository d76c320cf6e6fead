/*
 * Stores one row per visitor visit. VisitorVisitLog is a client-side action record that arrives as
 * base64-encoded JSON. VisitorsVisits is the table-wide collection, with a visitor-id lookup and a
 * date-range query. VisitorVisits is one visitor's child collection: Track and Log build a
 * VisitorVisit.Model from the request and hand its insertion to the website action queue. The
 * database write and the optional debug logging therefore run when that queued action executes,
 * not inline.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3
{
	public class VisitorVisitLog : iSerializable
	{
		public string ScriptName { get; set; }
		public string Action { get; set; }
		public string Url { get; set; }
		public string Text { get; set; }

		/// <summary>
		/// Fails at four stages, each returning false with a null log: empty input, a base64
		/// decoding exception, empty decoded text, or a JSON exception. On success errorMessage is
		/// null.
		/// </summary>
		public static bool ConvertFrom(string encoded, out VisitorVisitLog uiLog, out string errorMessage)
		{
			if (encoded.IsEmpty())
			{
				uiLog = null;
				errorMessage = "Encoded string is empty.";
				return false;
			}

			string json;
			try
			{
				json = encoded.FromBase64();
			}
			catch (Exception ex)
			{
				errorMessage = "Error decoding because " + ex.Message;
				uiLog = null;
				return false;
			}

			if (json.IsEmpty())
			{
				errorMessage = "Decoded json is empty.";
				uiLog = null;
				return false;
			}

			try
			{
				uiLog = JsonConvert.DeserializeObject<VisitorVisitLog>(json);
				errorMessage = null;
				return true;
			}
			catch (Exception ex2)
			{
				errorMessage = "Error deserializing json because " + ex2.Message;
				uiLog = null;
				return false;
			}
		}
	}

	public class VisitorsVisits : DbItems<VisitorVisit, VisitorVisit.Model>
	{
		public static bool IsDebugEnabled { get; set; }
		internal DbItems<VisitorVisit, VisitorVisit.Model>.DbItemsLookup<int> ByVisitorId { get; }
		public VisitorsVisits(iWebsite website) : base(website.DATABASE.AdoDatabase, "pages3-visitors-visits".Strip("-"))
		{

			ByVisitorId = Lookups.Create<int>("visitorid");
		}

		/// <summary>
		/// SQL BETWEEN includes both ends of the dateadded range.
		/// </summary>
		internal VisitorVisit[] GetVisits(DateTime startDate, DateTime endDate)
		{
			return this.Query($"dateadded between '{startDate.ToDatabaseDateTime()}' and '{endDate.ToDatabaseDateTime(true)}'");
		}


		public override VisitorVisit CreateInstance(Record record) => new VisitorVisit(record);
	}

	public class VisitorVisits : DbItemChildren<Visitor, VisitorsVisits, VisitorVisit, VisitorVisit.Model>
	{

		private static Selmelio.Sitepages.CMS.ConsoleLogger Logger;
		public static bool IsDebugEnabled { get; set; }
		private static Selmelio.Sitepages.CMS.iWebsite WEBSITE => Selmelio.Sitepages.CMS.Website.INSTANCE;

		/// <summary>
		/// Reaches the shared table-wide collection through the static website instance and links
		/// rows by the "visitorid" column.
		/// </summary>
		public VisitorVisits(Visitor parent) : base(parent, WEBSITE.PagesAPI().Visitors.Visits, "visitorid")
		{
		}

		public VisitorVisit[] Get() => this.All().OrderBy(v => v.Id).ToArray();

		/// <summary>
		/// Returns silently when TryGet rejects the request. The logged URL replaces the request
		/// URL only when it is non-empty.
		/// </summary>
		public void Log(HttpContext context, VisitorVisitLog log)
		{
			if (!VisitorVisit.Model.TryGet(this.Parent, context, out var model))
				return;

			if (log.Url.NotEmpty())
				model.Url = log.Url;
			model.Log = log;
			Insert(model);
		}
		public void Track(HttpContext context, string url = null)
		{
			if (!VisitorVisit.Model.TryGet(this.Parent, context, out var model))
				return;

			if (url.NotEmpty())
				model.Url = url;
			Insert(model);
		}
		
		/// <summary>
		/// The Logger is created lazily on the first debug message and shared statically across
		/// instances. Debug output is written only for a visit carrying a Log or a non-empty
		/// referer.
		/// </summary>
		private void Insert(VisitorVisit.Model model)
		{
			WEBSITE.ActionQueue.Add(() =>
			{
				this.Create(model);

				if (IsDebugEnabled)
				{
					if (Logger==null)
						Logger = WEBSITE.SERVICE.GetLogger(this);
					
					if (model.Log != null)
						Logger.Important($"Visitor #{this.Parent.Id} at {model.IpAddress} with browser ({(model.Browser.HasValue ? model.Browser.Value.ToName() : null)}/{(model.OperatingSystem.HasValue ? model.OperatingSystem.Value.ToName() : null)}) @ [{ model.Url}] just {model.Log.Action} and then {model.Log.Text}.");
					else if (model.Referer.NotEmpty())
						Logger.Important($"Visitor #{this.Parent.Id} at {model.IpAddress} from {model.Referer} with useragent {model.UserAgent} ({(model.Browser.HasValue ? model.Browser.Value.ToName() : null)}/{(model.OperatingSystem.HasValue ? model.OperatingSystem.Value.ToName() : null)}) just visited [{model.Url}].");
				}
			});
		}

	}

}

/*
 * Handles one call to the API server. The token header is resolved to a stored API key, then the
 * attribute hooks for the action run, filtered to those the key may use. Handle must run first,
 * because the hook filter reads APIKey and only IsAuthorized sets it. Errors go both to the site
 * log and to log rows, and Process queues one summary row on each of its exit paths.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Module.Do;
using Selmelio.Mvc.Controllers;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Module.APIServer
{
	public class APIRequest : WebsiteRequest
	{
		private const string APIRequestTokenKey = "X-Authorization";

		public static Type Attribute { get; } = typeof(APIRequestAttribute);
		public static HooksController Hooks { get; } = new HooksController();

		private APIKey _APIKey;


		public APIRequest(HttpContext httpContext, iWebsite website, int version) : base(httpContext, website)
		{
			Version = version;
		}

		public int Version { get; }

		public APIKey APIKey => _APIKey;

		internal bool IsAuthorized(out string errorMessage)
		{
			// A missing header and an empty value give the same message; only a non-empty token is
			// checked against APIKeys.BySid, with the header name looked up in lower case.
			if (!Headers.TryGetValue(APIRequestTokenKey.ToLower(), out var someSid))
			{
				errorMessage = $"Not Authorized. You must supply a valid token in the {APIRequestTokenKey} header";
				return false;
			}
			if (someSid.IsEmpty())
			{
				errorMessage = $"Not Authorized. You must supply a valid token in the {APIRequestTokenKey} header";
				return false;
			}
			if (!((IItemsLookup<APIKey, string>)WEBSITE.APIServerAPI().APIKeys.BySid).TryGetValue(someSid, out var model))
			{
				errorMessage = $"Not Authorized. The token supplied is not valid";
				return false;
			}
			// Storing the key here is what later lets HasAccess check capabilities and lets Log
			// file messages under the key.
			_APIKey = model;
			errorMessage = null;
			Status = WebsiteRequestStatuses.OK;
			return true;
		}

		public virtual bool GetData<T>(out T data, out string errorMessage) where T : class, iSerializable
		{
			// Version 1 expects the JSON payload in the posted data field; APIRequestv2 reads the
			// raw body instead.
			var json = P("data");
			if (json.IsEmpty())
			{
				errorMessage = $@"could not deserialize data because there was no data value in the post request";
				data = null;
				return false;
			}
			try
			{
				data = JsonConvert.DeserializeObject<T>(json);
				errorMessage = null;
				return true;
			}
			catch (Exception ex)
			{
				data = null;
				errorMessage = $@"could not deserialize data because {ex.Message}";
				return false;
			}
		}

		public override string ToJson()
		{
			return base.ToJson();
		}

		/// <summary>
		/// When the hooks ran, the response is written only if the handlers did not end it. Any
		/// other outcome records an error and writes JSON only when the content type is JSON.
		/// </summary>
		public override async Task Process()
		{
			try
			{
				AsyncResult invoked = await Hooks.Invoke(this);
				if ((bool)invoked)
				{
					// IsEnded means a handler already finished the response, so the default JSON
					// body is skipped.
					if (!IsEnded) { await HttpContext.Response.WriteAsync(ToJson()); }
					SendLog();
					return;
				}
				// A false hook result becomes an error and falls through to the shared error write
				// below.
				SetErrorMessage("Hooks Failed because " + invoked.ErrorMessage);
			}
			catch (System.Threading.ThreadAbortException) { }
			catch (Exception e)
			{
				SetErrorMessage(e.Message);
			}
			if (!IsEnded && ContentType == "application/json")
			{ HttpContext.Response.Write(ToJson()); }
			SendLog();

		}

		/// <summary>
		/// Queued so the log write does not hold up the response; the row is read from the request
		/// now, while the request is still open.
		/// </summary>
		private void SendLog()
		{
			var model = new Log.Model(this);
			WEBSITE.ActionQueue.Add(() =>
			{
				WEBSITE.APIServerAPI().Logs.Create(model);
			});
		}

		public void Log(string text)
		{
			if (text.IsEmpty()) { return; }
			// With a known key the row is created at once through the key's log list; otherwise it
			// is queued the way SendLog does it, with no key id.
			if (APIKey != null) { APIKey.Logs.Add(this, text); return; }
			var model = new Log.Model(this) { ErrorMessage = text };
			WEBSITE.ActionQueue.Add(() => WEBSITE.APIServerAPI().Logs.Create(model));
		}

		public override void SetErrorMessage(string errorMessage)
		{
			if (errorMessage.IsEmpty()) { return; }
			// Each error goes to the site log, then to a log row through Log, then to the response
			// state, so one failed request can produce several log rows.
			WEBSITE.Important(GetType(), $"[{Action}] {errorMessage}");
			Log(errorMessage);
			base.SetErrorMessage(errorMessage);
		}

		protected override string MakeSafe(string value)
		{

			// An unsafe value becomes an empty string and records an error, so the caller
			// continues with empty input.
			if (IsSafe(value)) { return value; }
			SetErrorMessage($@"Invalid value detected.");
			return string.Empty;
		}

		public bool TryGetUpload(string code, string targetFolder, out System.IO.FileInfo uploadedFile, out string errorMessage)
		{
			if (!WEBSITE.DoAPI().Uploads.APIServer.TryGet(this, code, targetFolder, out var doUpload, out errorMessage))
			{
				uploadedFile = null;
				return false;
			}
			uploadedFile = doUpload.File;
			return true;
		}

		internal virtual async Task Handle()
		{
			// Authorization failure writes the JSON error directly and never runs Process, so no
			// hooks run and SendLog is not called; the only row is the one that SetErrorMessage
			// queues.
			if (!IsAuthorized(out var e))
			{
				WEBSITE.Important(GetType(), e);
				SetErrorMessage(e);
				await HttpContext.Response.WriteAsync(ToJson());
				return;
			}
			await Process();
		}


		#region Hook Callback

		public class HooksController : AttributeHooksController<APIRequestAttribute, APIRequest>
		{
			protected override ICallback CreateInstance(APIRequestAttribute attribute, Action<APIRequest[]> hook)
			{
				var cb = base.CreateInstance(attribute, hook);
				// Version 2 callbacks also get a page route as each hook is registered.
				if (attribute.Version == 2)
				{
					APIRequestv2.AddRoute(cb);
				}
				return cb;
			}

			protected override bool Get(APIRequest req, out ICallback[] actions)
			{
				if (!base.Get(req, out actions)) { return false; }
				// Keeps only the callbacks the request's key may use; each rejected callback also
				// records its error on the request.
				actions = actions.Where(i => HasAccess(req, i)).ToArray();
				return actions.Length > 0;
			}

			private bool HasAccess(APIRequest req, ICallback pair)
			{
				if (!req.APIKey.IsAuthorized(req, pair.Attribute, out var errorMessage))
				{
					req.WEBSITE.Important(GetType(), errorMessage);
					req.SetErrorMessage(errorMessage);
					return false;
				}
				return true;
			}
		}

		#endregion

		public override string GetBaseUrl() => $@"/remote/apiv1";

	}
}

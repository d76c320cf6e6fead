/*
 * Wraps one HTTP request as a dictionary whose entries become the JSON reply. The query string,
 * post data, headers, server variables, body, uploads and IP are read from HttpContext only when
 * first used. Process checks for a banned IP, runs the static hooks and then the optional
 * authorized handler. Finally it writes the dictionary as JSON, unless SendHtml, BinaryWrite or
 * DownloadText has already called End. Banned IPs, DOMAIN, the hooks, proxy mode and the page
 * template are static and shared by all requests.
 */
using Selmelio.Core;
using Selmelio.Module.Pages3;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.CSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Selmelio.Sitepages.CMS.WebsiteRequest.AuthorizedRequestHandlerObject;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// AllowMultiple lets one method carry several actions; Inherited = false keeps overriding
	/// methods from picking the attribute up.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public class WebsiteRequestAttribute : Attribute, iWebsiteRequestAttribute
	{
		public string Action { get; }
		public WebsiteRequest.Priorities Priority { get; }

		/// <summary>
		/// Without an explicit priority the attribute uses Normal, which is 50.
		/// </summary>
		public WebsiteRequestAttribute(string action) : this(action, WebsiteRequest.Priorities.Normal)
		{
		}
		public WebsiteRequestAttribute(string action, WebsiteRequest.Priorities priority)
		{
			Action = action;
			Priority = priority;
		}
	}

	/// <summary>
	/// Its entries are seeded in the constructor and updated by setters such as Status, Action and
	/// Id; they form the payload that Process writes with ToJson.
	/// </summary>
	public class WebsiteRequest : DICT, iWebsiteRequest, iAttributeHook
	{
		private WebsiteRequestStatuses _Status;

		/// <summary>
		/// First to Tenth take 1-10, the pair around Normal takes 49-51 and the Last names take
		/// 90-100, which leaves gaps between the groups.
		/// </summary>
		public enum Priorities
		{
			AbsoluteFirst = 0,
			First = 1,
			Second = 2,
			Third = 3,
			Fourth = 4,
			Fifth = 5,
			Sixth = 6,
			Seventh = 7,
			Eighth = 8,
			Ninth = 9,
			Tenth = 10,
			BeforeNormal = 49,
			Normal = 50,
			AfterNormal = 51,
			TenthLast = 90,
			NinthLast = 91,
			EighthLast = 92,
			SeventhLast = 93,
			SixthLast = 94,
			FifthLast = 95,
			FourthLast = 96,
			ThirdLast = 97,
			SecondLast = 98,
			Last = 99,
			AbsoluteLast = 100
		}


		public static Type Attribute = typeof(WebsiteRequestAttribute);
		private List<string> ErrorMessages { get; } = new List<string>();
		public HttpContext HttpContext { get; }
		/// <summary>
		/// Static, so changing it alters how every later request resolves its IP address.
		/// </summary>
		internal static bool IsProxyModeEnabled { get; set; } = false;
		public Selmelio.Module.Do.Input Input { get; set; } = new Selmelio.Module.Do.Input();
		public List<Selmelio.Module.Pages3.Responses.Response> Responses { get; } = new List<Selmelio.Module.Pages3.Responses.Response>();
		public iWebsite WEBSITE { get; }
		/// <summary>
		/// Set only by the first request whose host is non-empty; the setter is private and only
		/// the constructor assigns it.
		/// </summary>
		public static string DOMAIN { get; private set; } = string.Empty;
		private const string InSecureProtocol = "http://";
		private const string SecureProtocol = "https://";
		public static bool IsIpAddressBanningEnabled { get; set; } = true;
		/// <summary>
		/// Shared by all requests; IsSafe fills it and Process checks it first. A bag keeps
		/// duplicates, so one address can be added more than once.
		/// </summary>
		private static ConcurrentBag<string> BannedIpAddresses { get; } = new ConcurrentBag<string>();
		public WebsiteRequest Request { get { return this; } }
		/// <summary>
		/// Set by End; Process checks it so that nothing is written after a method has produced the
		/// response itself.
		/// </summary>
		public bool IsEnded { get; private set; }
		public static WebsiteRequestHooksController Hooks { get; } = new WebsiteRequestHooksController();

		public WebsiteRequest(HttpContext httpContext, iWebsite website)
		{
			HttpContext = httpContext;
			WEBSITE = website;

			// Each request part is fetched from HttpContext only on first read; Sid uses Cached
			// instead, so its setter can invalidate it.
			this._FingerPrint = ApplicationExtensions.GetLazy<FingerPrint>(this.FingerPrintGetter);
			this._Post = ApplicationExtensions.GetLazy<Dictionary<string, string>>(this.PostGetter);
			this._QueryString = ApplicationExtensions.GetLazy<Dictionary<string, string>>(this.QueryStringGetter);
			this._ServerVariables = ApplicationExtensions.GetLazy<Dictionary<string, string>>(this.ServerVariablesGetter);
			this._IpAddress = ApplicationExtensions.GetLazy<string>(this.IpAddressGetter);
			this._RawText = ApplicationExtensions.GetLazy<string>(this.RawTextGetter);
			this._Headers = ApplicationExtensions.GetLazy<Dictionary<string, string>>(this.HeadersGetter);
			this._Sid = new Cached<string>(this.SidGetter);
			this._UploadedFiles = ApplicationExtensions.GetLazy<iPostedFile[]>(this.UploadedFilesGetter);
			this._Domain = ApplicationExtensions.GetLazy<string>(() => { return this.ServerVariables.Get("http_host"); });

			// Reading Spid, Action and Id here makes the query string parse during construction.
			this["spid"] = this.Spid;
			this["action"] = this.Action;
			this["id"] = this.Id;
			this["message"] = string.Empty;
			this["messageTitle"] = string.Empty;
			this["_responses"] = this.Responses;
			this.Status = WebsiteRequestStatuses.OK;
			// Domain reads the http_host server variable, and DOMAIN takes it only while DOMAIN is
			// still empty.
			if (WebsiteRequest.DOMAIN == string.Empty && !this.Domain.IsEmpty())
			{
				WebsiteRequest.DOMAIN = Domain;
			}
			this.TimeZoneOffset = this.Q("").ToDouble();
		}
		/// <summary>
		/// The setter copies the value's name into the status entry, and IsError compares against
		/// that entry.
		/// </summary>
		public WebsiteRequestStatuses Status
		{
			get
			{
				return _Status;
			}
			set
			{
				this._Status = value;
				this["status"] = value.ToName();
			}
		}
		/// <summary>
		/// Identity comes from the identity query field, or else from Base64 of the user agent, IP
		/// and host joined into one string.
		/// </summary>
		private FingerPrint FingerPrintGetter()
		{
			return new FingerPrint
			{
				IpAddress = this.IpAddress,
				Domain = this.Domain,
				Browser = this.Browser,
				Protocol = this.Protocol,
				ProtocolAndDomain = this.ProtocolAndDomain,
				Identity = Q("identity").OrDefault(() => { return (Browser + IpAddress + Domain).ToBase64(); })
			};
		}
		public void End()
		{
			IsEnded = true;
		}

		/// <summary>
		/// Clears the response, writes the bytes with Content-Length set from the array size,
		/// flushes and calls End. If a step throws, the exception is logged unless its type name is
		/// HttpException. End is then not reached, so Process does not hold back its own write.
		/// </summary>
		public void BinaryWrite(string contentType, byte[] stream, string filename = null)
		{
			try
			{
				HttpContext.Response.Clear();
				HttpContext.Response.ContentType = contentType;
				if (filename != null)
				{
					HttpContext.Response.AddHeader("Content-Disposition", "attachment; filename=" + filename);
				}
				HttpContext.Response.AddHeader("content-length", stream.Length.ToString());
				HttpContext.Response.BinaryWrite(stream);
				HttpContext.Response.Flush();
				End();
			}
			catch (Exception ex)
			{
				if (ex.GetType().Name != "HttpException")
				{
					ConsoleLogger.Important(WEBSITE, this.GetType(), ex.ToString());
				}
			}
		}

		/// <summary>
		/// Sets only the status code and leaves the body to whatever writes the response.
		/// </summary>
		public void SetAs404()
		{
			HttpContext.Response.StatusCode = 404;
		}
		public object Data
		{
			get
			{
				return this["data"];
			}
			set
			{
				this["data"] = value;
			}
		}
		public string Browser
		{
			get
			{
				return Headers.Get("user-agent");
			}
		}
		private Lazy<string> _IpAddress { get; }
		public string IpAddress
		{
			get
			{
				return _IpAddress.Value;
			}
		}

		private string IpAddressGetter()
		{
			if (IsProxyModeEnabled)
			{
				return GetProxyModeIpAddress();
			}
			if (ServerVariables.TryGetValue("remote_addr", out var remoteAddr) && !remoteAddr.IsEmpty())
			{
				return remoteAddr;
			}
			return "0.0.0.0";
		}

		private string GetProxyModeIpAddress()
		{
			if (Headers.TryGetValue("http_x_forwarded_for", out var xForwardedFor))
			{
				if (xForwardedFor.IsEmpty())
				{
					return "0.0.0.0";
				}
				// the proxy appends the address it received the request from as the last entry
				var lastHop = xForwardedFor.Split(',').Last().Trim();
				if (lastHop.IsEmpty())
				{
					return "0.0.0.0";
				}
				// An IPv4 address may carry a port; an IPv6 address has more than one colon.
				if (lastHop.Count(c => c == ':') == 1)
				{
					return lastHop.Split(':')[0];
				}
				return lastHop;
			}
			// doesn't have http_x_forwarded_for, might have remote_addr
			if (Headers.TryGetValue("remote_addr", out var remoteAddr) && !remoteAddr.IsEmpty())
			{
				return remoteAddr;
			}
			return "0.0.0.0";
		}

		private Lazy<FingerPrint> _FingerPrint { get; }
		public FingerPrint FingerPrint { get { return _FingerPrint.Value; } }
		private Lazy<string> _Domain { get; }
		public string Domain { get { return _Domain.Value; } }
		private Lazy<Dictionary<string, string>> _QueryString { get; }
		public Dictionary<string, string> QueryString
		{
			get
			{
				return _QueryString.Value;
			}
		}
		private Lazy<Dictionary<string, string>> _Post { get; }
		public Dictionary<string, string> Post
		{
			get
			{
				return _Post.Value;
			}
		}
		public double TimeZoneOffset { get; }
		/// <summary>
		/// The field name is lower-cased before lookup, and a missing field gives an empty string,
		/// not null.
		/// </summary>
		public string Q(string field)
		{
			if (QueryString.TryGetValue(field.ToLowerInvariant(), out var value))
			{
				return value;
			}
			return string.Empty;
		}

		public int QInt(string field)
		{
			return this.Q(field).ToInteger();
		}

		public DateTime QDate(string field)
		{
			return this.Q(field).ToDateTime();
		}
		/// <summary>
		/// With no HttpContext this returns an empty dictionary, so the query readers find no
		/// fields.
		/// </summary>
		private Dictionary<string, string> QueryStringGetter()
		{
			if (HttpContext == null)
			{
				return new Dictionary<string, string>();
			}
			return HttpContext.GetQueryString();
		}
		private Dictionary<string, string> PostGetter()
		{
			if (HttpContext == null)
			{
				return new Dictionary<string, string>();
			}
			return HttpContext.GetPost();
		}
		private Lazy<Dictionary<string, string>> _ServerVariables { get; }
		public Dictionary<string, string> ServerVariables { get { return _ServerVariables.Value; } }
		private Dictionary<string, string> ServerVariablesGetter()
		{
			return HttpContext.GetServerVariables();
		}
		private Dictionary<string, string> HeadersGetter()
		{
			return HttpContext.GetHeaders();
		}
		private Lazy<string> _RawText { get; }
		private string RawTextGetter()
		{
			return HttpContext.GetRawText();
		}
		public string RawText
		{
			get { return _RawText.Value; }
		}
		private Lazy<iPostedFile[]> _UploadedFiles { get; }
		public iPostedFile[] UploadedFiles
		{
			get
			{
				return _UploadedFiles.Value;
			}
		}
		/// <summary>
		/// Zero-length files are skipped without error. A file whose extension is not allowed is
		/// deleted by its FileName path and sets an error on the request. The getter runs on the
		/// first read of UploadedFiles, so that error appears only then.
		/// </summary>
		private iPostedFile[] UploadedFilesGetter()
		{
			ConsoleLogger.Important(this, "[UploadedFilesGetter] starting");
			var files = new List<iPostedFile>();
			foreach (var file in HttpContext.GetUploadedFiles())
			{
				ConsoleLogger.Important(this, $"[UploadedFilesGetter] file: {file.ContentLength} bytes");
				if (file.ContentLength > 0)
				{
					if (IsUploadedFileValid(file))
					{
						files.Add(file);
					}
					else
					{
						ConsoleLogger.Important(WEBSITE, this.GetType(), "Invalid file");
						try
						{
							File.Delete(file.FileName);
						}
						catch (Exception ex)
						{
							ConsoleLogger.Important(WEBSITE, this.GetType(), ex.ToString());
						}

						this.SetErrorMessage("Illegal file type uploaded.");
					}
				}
			}
			ConsoleLogger.Important(this, $"[UploadedFilesGetter] finished - {files.Count} files received");
			return files.ToArray();
		}

		private bool IsUploadedFileValid(iPostedFile file)
		{
			return FileInfoExtensions.AllowedFileExtensions.Contains(file.FileName.FileExtension());
		}

		/// <summary>
		/// Content-Length is the UTF-8 byte count, so "é" counts 2; an empty contentType falls back
		/// to application/octet-stream.
		/// </summary>
		public void DownloadText(string fText, string contentType, string fFilename)
		{
			this.HttpContext.Response.Clear();
			this.HttpContext.Response.AddHeader("Content-Disposition", "attachment; filename=" + fFilename);
			this.HttpContext.Response.AddHeader("Content-Length", System.Text.Encoding.UTF8.GetByteCount(fText).ToString());
			if (!contentType.IsEmpty())
			{
				this.HttpContext.Response.ContentType = contentType;
			}
			else
			{
				this.HttpContext.Response.ContentType = "application/octet-stream";
			}
			this.HttpContext.Response.Write(fText);
			this.HttpContext.Response.Flush();
			End();
		}

		public string ProtocolAndDomain
		{
			get
			{
				return Protocol + Domain;
			}
		}
		public string Protocol
		{
			get
			{
				if (HttpContext == null)
				{
					return InSecureProtocol;
				}
				return HttpContext.GetProtocol();
			}
		}

		/// <summary>
		/// Reads post data the same way Q reads the query: the name is lower-cased, and a missing
		/// field gives an empty string.
		/// </summary>
		public string P(string field)
		{
			field = field.ToLowerInvariant();
			if (Post.ContainsKey(field))
			{
				return Post.Get(field);
			}
			return string.Empty;
		}

		public int PInt(string field)
		{
			return this.P(field).ToInteger();
		}

		/// <summary>
		/// Returns false whenever banning is switched off, even for addresses already in the bag.
		/// </summary>
		private bool IsBannedIpAddress()
		{
			return WebsiteRequest.IsIpAddressBanningEnabled && BannedIpAddresses.Contains(IpAddress);
		}

		protected bool IsSafe(string value)
		{
			string[] illegalWords;
			if (!value.HasAny(StringExtensions.Baddies, out illegalWords))
			{
				return true;
			}
			else
			{
				if (!IpAddress.IsEmpty() && IpAddress != "0.0.0.0")
				{
					BannedIpAddresses.Add(IpAddress);
				}
				ConsoleLogger.Important(WEBSITE, this.GetType(), "Invalid value detected. words=" + illegalWords.Join(" | "));
				return false;
			}
		}

		/// <summary>
		/// Turns a value that fails IsSafe into an empty string; the failed check has already
		/// banned the IP.
		/// </summary>
		protected virtual string MakeSafe(string value)
		{
			if (IsSafe(value))
			{
				return value;
			}
			return string.Empty;
		}

		/// <summary>
		/// Null means not yet read; the first get takes the query's action or an empty string, and
		/// any value set afterwards is kept.
		/// </summary>
		private string _Action;
		public override string Action
		{
			get
			{
				if (this._Action == null)
				{
					if (QueryString.ContainsKey("action"))
					{
						this._Action = QueryString.Get("action");
					}
					else
					{
						this._Action = string.Empty;
					}
				}
				return this._Action;
			}
			set
			{
				this._Action = value;
				this["action"] = value;
			}
		}

		/// <summary>
		/// The getter always reads the query string, while the setter changes only the spid entry.
		/// </summary>
		public override string Spid
		{
			get
			{
				return QueryString.Get("spid");
			}
			set
			{
				this["spid"] = value;
			}
		}

		/// <summary>
		/// -9 marks the id as not yet computed; linkid=42 gives 42, and a missing linkid gives 0.
		/// </summary>
		private int _Id = -9;
		public override int Id
		{
			get
			{
				if (this._Id == -9)
				{
					if (QueryString == null)
					{
						this._Id = 0;
						return this._Id;
					}
					if (QueryString.ContainsKey("linkid"))
					{
						this._Id = QueryString.Get("linkid").ToInteger();
					}
					else
					{
						this._Id = 0;
					}
				}
				return this._Id;
			}
			set
			{
				this._Id = value;
				this["id"] = value;
			}
		}

		/// <summary>
		/// Without an HttpContext the getter reports application/json and the setter does nothing.
		/// </summary>
		public string ContentType
		{
			get
			{
				return (HttpContext?.Response.ContentType).OrDefault("application/json");
			}
			set
			{
				if (HttpContext != null)
				{
					this.HttpContext.Response.ContentType = value;
				}
			}
		}

		private Lazy<Dictionary<string, string>> _Headers { get; }
		public Dictionary<string, string> Headers { get { return _Headers.Value; } }

		private Cached<string> _Sid { get; }
		/// <summary>
		/// Setting writes a Bearer Authorization header and invalidates the cache, so the next read
		/// runs SidGetter again.
		/// </summary>
		public string Sid
		{
			get
			{
				return _Sid.Value;
			}
			set
			{
				Headers["Authorization"] = "Bearer " + value;
				_Sid.Invalidate();
			}
		}
		/// <summary>
		/// A Bearer Authorization header takes precedence over the sid query field; with neither,
		/// the result is empty.
		/// </summary>
		protected virtual string SidGetter()
		{
			AsyncResult<string> bearerToken = this.GetBearerToken();
			if (bearerToken)
			{
				return bearerToken.Data;
			}
			string value;
			if (QueryString.TryGetValue("sid", out value))
			{
				return value;
			}
			return string.Empty;
		}

		public string ErrorMessage
		{
			get
			{
				return this.Get<string>("message");
			}
		}

		public bool IsError
		{
			get
			{
				return this.Get<string>("status") == "ERROR";
			}
		}

		/// <summary>
		/// Messages accumulate: after SetErrorMessage("A") and then SetErrorMessage("B"), the
		/// message entry is "A&lt;br /&gt;B".
		/// </summary>
		public virtual void SetErrorMessage(string errorMessage)
		{
			ErrorMessages.Add(errorMessage);
			this.Status = WebsiteRequestStatuses.ERROR;
			this["message"] = ErrorMessages.Join("<br />");
		}

		/// <summary>
		/// Shares the list with SetErrorMessage, so earlier errors are joined into this message;
		/// width defaults to 900.
		/// </summary>
		public void SetMessageTo(string title, string message, int? width = null)
		{
			if (width == null)
			{
				width = 900;
			}
			ErrorMessages.Add(message);
			this.Status = WebsiteRequestStatuses.MESSAGE;
			this["message"] = ErrorMessages.Join("<br />");
			this["messageTitle"] = title;
			this["messageWidth"] = width;
		}
		/// <summary>
		/// "Bearer abc123" succeeds with Data "abc123"; a missing header or a different prefix
		/// gives a failed result with a message. The prefix match is case-sensitive.
		/// </summary>
		public AsyncResult<string> GetBearerToken()
		{
			if (!Headers.TryGetValue("authorization", out var authorizationString))
			{
				return new AsyncResult<string>("you must supply an Authorization header");
			}
			if (!authorizationString.StartsWith("Bearer "))
			{
				return new AsyncResult<string>("invalid Authorization header");
			}
			return new AsyncResult<string>(string.Empty).AsSuccessful(authorizationString.StripStarting("Bearer "));
		}

		/// <summary>
		/// Optional and static; when it is set, Process passes it each request that the hooks did
		/// not finish.
		/// </summary>
		public static AuthorizedRequestHandlerObject AuthorizedRequestHandler { get; set; }
		public abstract class AuthorizedRequestHandlerObject
		{
			public enum Results
			{
				Success,
				NotAnAuthorizedRequest
			}

			protected AuthorizedRequestHandlerObject()
			{
			}
			public abstract Task<AsyncResult<Results>> Process(WebsiteRequest req);
		}

		/// <summary>
		/// A banned IP gets only ProcessBannedRequest. A failed hook result is recorded as an
		/// error, but processing continues.
		/// </summary>
		public virtual async Task Process()
		{
			if (IsBannedIpAddress())
			{
				this.ProcessBannedRequest();
				return;
			}
			AsyncResult<int> precallResult = await Hooks.Invoke(this);
			if (!precallResult)
			{
				this.SetErrorMessage(precallResult.ErrorMessage);
			}
			// Positive Data from the hooks stops processing before the authorized handler runs.
			if (precallResult.Data > 0)
			{
				if (!IsEnded)
				{
					await HttpContext.Response.WriteAsync(ToJson());
				}
				return;
			}
			// Whatever the handler returns, the request ends with a JSON write unless End was
			// called.
			if (AuthorizedRequestHandler != null)
			{
				AsyncResult<AuthorizedRequestHandlerObject.Results> res = await AuthorizedRequestHandler.Process(this);
				if (res == AuthorizedRequestHandlerObject.Results.Success)
				{
					if (!IsEnded)
					{
						await HttpContext.Response.WriteAsync(ToJson());
					}
					return;
				}
			}
			if (!IsEnded)
			{
				await HttpContext.Response.WriteAsync(ToJson());
			}
		}

		/// <summary>
		/// Marks the status INPUT and exposes Input under the input entry.
		/// </summary>
		public void RequestInput()
		{
			Status = WebsiteRequestStatuses.INPUT;
			this["input"] = Input;
		}

		/// <summary>
		/// After the first banned request reads the file, its text stays in this static field and
		/// later banned requests reuse it.
		/// </summary>
		static string BannedMessage = null;
		private void ProcessBannedRequest()
		{
			ConsoleLogger.Important(WEBSITE, this.GetType(), "IP ADDRESS BANNED: " + IpAddress);
			if (BannedMessage != null)
			{
				HttpContext.Response.Write(BannedMessage);
			}
			else
			{
				BannedMessage = WEBSITE.FILESYSTEM.readfile("/js/merged.min.js");
				HttpContext.Response.Write(BannedMessage);
			}
		}

		/// <summary>
		/// Calls End, so Process does not append JSON after the HTML.
		/// </summary>
		public void SendHtml(string html)
		{
			HttpContext.Response.ContentType = "text/html";
			HttpContext.Response.Write(html);
			End();
		}

		/// <summary>
		/// Replaceable template source for the SetHtmlPageTo overloads that take no template;
		/// GetHtmlPage does not use it.
		/// </summary>
		public static Func<WebsiteRequest, string> GetHtmlPageTemplate { get; set; } = (WebsiteRequest req) =>
		{
			return req.WEBSITE.RESOURCES.Text("/functions/modules/argylefox/templates/staticpage.html"); // default is the simple 'static' template
		};
		/// <summary>
		/// Makes sure the style overrides and compiled scripts exist, and puts merged.min.js and
		/// style-overrides.css ahead of the caller's resources. It then fills the title, html, js
		/// and css placeholders and sends the page as HTML, which ends the request.
		/// </summary>
		public void SetHtmlPageTo(string template, string title, string body, string[] javascriptResourcePaths, string[] cssResourcePaths)
		{
			WEBSITE.PagesAPI().StyleOverrides.WriteIfNecessary();
			WEBSITE.PagesAPI().Pages.CompileJavascriptsIfNecessary();

			var javascriptResources = new List<string>()
			{
				"/js/merged.min.js"
			};
			javascriptResources.AddRange(javascriptResourcePaths.Select((i) => { return i.ToJavascriptResourcePath(); }));

			var cssResources = new List<string>()
			{
				"/files/css/style-overrides.css"
			};
			cssResources.AddRange(cssResourcePaths.Select((i) => { return i.ToCssResourcePath(); }));

			this.SendHtml(template.ReplacePlaceholder("title", title)
				.ReplacePlaceholder("html", body)
				.ReplacePlaceholder("js", javascriptResources.Select((i) => { return i.ToJavascriptScriptTag(); }).Join("\n"))
				.ReplacePlaceholder("css", cssResources.Select((i) => { return i.ToCssLinkTag(); }).Join("\n")));
		}
		public void SetHtmlPageTo(string title, string body, string[] javascriptResourcePaths, string[] cssResourcePaths)
		{
			this.SetHtmlPageTo(GetHtmlPageTemplate.Invoke(this), title, body, javascriptResourcePaths, cssResourcePaths);
		}

		/// <summary>
		/// Builds the same page as SetHtmlPageTo but always from the static page template, and
		/// returns the HTML instead of sending it.
		/// </summary>
		public static string GetHtmlPage(iWebsite website, string title, string body, string[] javascriptResourcePaths, string[] cssResourcePaths)
		{
			website.PagesAPI().StyleOverrides.WriteIfNecessary();
			website.PagesAPI().Pages.CompileJavascriptsIfNecessary();

			var javascriptResources = new List<string>()
			{
				"/js/merged.min.js"
			};
			javascriptResources.AddRange(javascriptResourcePaths.Select((i) => { return i.ToJavascriptResourcePath(); }));

			var cssResources = new List<string>()
			{
				"/files/css/style-overrides.css"
			};
			cssResources.AddRange(cssResourcePaths.Select((i) => { return i.ToCssResourcePath(); }));

			return website.RESOURCES.Text("/functions/modules/argylefox/templates/staticpage.html").ReplacePlaceholder("title", title)
				.ReplacePlaceholder("html", body)
				.ReplacePlaceholder("js", javascriptResources.Select((i) => { return i.ToJavascriptScriptTag(); }).Join("\n"))
				.ReplacePlaceholder("css", cssResources.Select((i) => { return i.ToCssLinkTag(); }).Join("\n"));
		}
		public void SetHtmlPageTo(string title, string body)
		{
			this.SetHtmlPageTo(title, body, new string[0], new string[0]);
		}
		public void SetHtmlPageTo(string body)
		{
			this.SetHtmlPageTo(string.Empty, body, new string[0], new string[0]);
		}

		/// <summary>
		/// Toasts go into Responses, the same list stored under _responses, so they appear in the
		/// JSON written later.
		/// </summary>
		public Selmelio.Module.Pages3.Responses.Toast AddToastResponse(string html)
		{
			var result = new Selmelio.Module.Pages3.Responses.Toast(html);
			Responses.Add(result);
			return result;
		}
		public Selmelio.Module.Pages3.Responses.Toast AddToastResponse(string title, string html)
		{
			var result = new Selmelio.Module.Pages3.Responses.Toast(title, html);
			Responses.Add(result);
			return result;
		}
		public void PreventIframeClickJack()
		{
			this.HttpContext.Response.AddHeader("X-Frame-Options", "DENY");
			this.HttpContext.Response.AddHeader("Content-Security-Policy", "frame-ancestors 'none'");
		}
		/// <summary>
		/// Virtual, so derived requests can change the path that ToUrl puts between the host and
		/// the query.
		/// </summary>
		public virtual string GetBaseUrl() => "/remote";
		public string ToUrl()
		{
			return WEBSITE.ENVIRONMENT.ProtocolAndDomain() + GetBaseUrl() + "/?" + this.GetQueryString();
		}
		public string GetQueryString()
		{
			return GetQueryString(QueryString);
		}
		/// <summary>
		/// Only values are URL-encoded; keys are used as they stand, and pairs are joined as
		/// a=1&amp;b=2.
		/// </summary>
		public static string GetQueryString(Dictionary<string, string> queryString)
		{
			return queryString.Select((i) => { return i.Key + "=" + i.Value.UrlEncode(); }).Join("&");
		}
		public string ToUrl(Dictionary<string, string> queryString)
		{
			return WEBSITE.ENVIRONMENT.ProtocolAndDomain() + GetBaseUrl() + "/?" + GetQueryString(queryString);
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// The values of a request as a website request reads them: query string, form post, headers
	/// and server variables as dictionaries whose keys match in any case, several values of one
	/// key joined with commas.
	/// </summary>
	public static class HttpContextRequestExtensions
	{
		public static Dictionary<string, string> GetQueryString(this HttpContext httpContext)
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var item in httpContext.Request.Query)
			{
				result[item.Key] = item.Value.ToString();
			}
			return result;
		}

		/// <summary>
		/// The form fields of a form post; any other request has none.
		/// </summary>
		public static Dictionary<string, string> GetPost(this HttpContext httpContext)
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (!httpContext.Request.HasFormContentType)
			{
				return result;
			}
			// Buffered and rewound, so the raw text of the body can still be read afterwards.
			httpContext.Request.EnableBuffering();
			var form = httpContext.Request.ReadFormAsync().GetAwaiter().GetResult();
			httpContext.Request.Body.Position = 0;
			foreach (var item in form)
			{
				result[item.Key] = item.Value.ToString();
			}
			return result;
		}

		/// <summary>
		/// Every header under its own name ("user-agent") and under its server variable name
		/// ("http_user_agent").
		/// </summary>
		public static Dictionary<string, string> GetHeaders(this HttpContext httpContext)
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var item in httpContext.Request.Headers)
			{
				var value = item.Value.ToString();
				result[item.Key] = value;
				result[ToServerVariableName(item.Key)] = value;
			}
			return result;
		}

		private static string ToServerVariableName(string headerName)
		{
			return "http_" + headerName.Replace('-', '_').ToLowerInvariant();
		}

		/// <summary>
		/// The server variables of the request, named as a web server names them: remote_addr,
		/// http_host, request_method, https ("on"/"off"), http_* for every header, and so on.
		/// </summary>
		public static Dictionary<string, string> GetServerVariables(this HttpContext httpContext)
		{
			var request = httpContext.Request;
			var connection = httpContext.Connection;
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var item in request.Headers)
			{
				result[ToServerVariableName(item.Key)] = item.Value.ToString();
			}
			var remoteAddress = connection.RemoteIpAddress;
			if (remoteAddress != null && remoteAddress.IsIPv4MappedToIPv6)
			{
				remoteAddress = remoteAddress.MapToIPv4();
			}
			var localAddress = connection.LocalIpAddress;
			if (localAddress != null && localAddress.IsIPv4MappedToIPv6)
			{
				localAddress = localAddress.MapToIPv4();
			}
			result["remote_addr"] = remoteAddress?.ToString() ?? string.Empty;
			result["remote_host"] = result["remote_addr"];
			result["remote_port"] = connection.RemotePort.ToString();
			result["local_addr"] = localAddress?.ToString() ?? string.Empty;
			result["server_port"] = (request.Host.Port ?? connection.LocalPort).ToString();
			result["server_name"] = request.Host.Host ?? string.Empty;
			result["http_host"] = request.Host.Value ?? string.Empty;
			result["server_protocol"] = request.Protocol ?? string.Empty;
			result["request_method"] = request.Method ?? string.Empty;
			result["https"] = request.IsHttps ? "on" : "off";
			result["query_string"] = request.QueryString.HasValue ? request.QueryString.Value.TrimStart('?') : string.Empty;
			result["path_info"] = request.Path.Value ?? string.Empty;
			result["script_name"] = request.PathBase.Value ?? string.Empty;
			result["url"] = request.PathBase.Value + request.Path.Value;
			result["request_uri"] = request.PathBase.Value + request.Path.Value + request.QueryString.Value;
			result["content_type"] = request.ContentType ?? string.Empty;
			result["content_length"] = request.ContentLength?.ToString() ?? string.Empty;
			return result;
		}

		/// <summary>
		/// The body of the request as text. The body is buffered and rewound, so it can still be
		/// read (as a form, for example) afterwards.
		/// </summary>
		public static string GetRawText(this HttpContext httpContext)
		{
			var request = httpContext.Request;
			request.EnableBuffering();
			request.Body.Position = 0;
			using (var reader = new StreamReader(request.Body, Encoding.UTF8, true, 4096, leaveOpen: true))
			{
				var text = reader.ReadToEndAsync().GetAwaiter().GetResult();
				request.Body.Position = 0;
				return text;
			}
		}

		/// <summary>
		/// The address the request came from, as a website request reads it: behind a proxy the
		/// last entry of X-Forwarded-For (without a port), otherwise the remote address of the
		/// connection; "0.0.0.0" when there is none.
		/// </summary>
		public static string GetIpAddress(this HttpContext httpContext)
		{
			if (WebsiteRequest.IsProxyModeEnabled)
			{
				var forwardedFor = httpContext.Request.Headers["X-Forwarded-For"].ToString();
				var lastHop = forwardedFor.Split(',').Last().Trim();
				if (lastHop.Length == 0)
				{
					return "0.0.0.0";
				}
				return lastHop.Contains(":") ? lastHop.Split(':')[0] : lastHop;
			}
			var remoteAddress = httpContext.Connection.RemoteIpAddress;
			if (remoteAddress == null)
			{
				return "0.0.0.0";
			}
			return (remoteAddress.IsIPv4MappedToIPv6 ? remoteAddress.MapToIPv4() : remoteAddress).ToString();
		}

		/// <summary>
		/// "https://" or "http://".
		/// </summary>
		public static string GetProtocol(this HttpContext httpContext)
		{
			return httpContext.Request.IsHttps ? "https://" : "http://";
		}
	} // HttpContextRequestExtensions
}

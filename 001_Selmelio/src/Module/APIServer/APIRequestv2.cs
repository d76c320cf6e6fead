/*
 * Version 2 request: it reads its payload from the raw body, can set an HTTP status together with
 * an error, and registers one page route per version 2 action, each of which creates a request and
 * runs Handle.
 */
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

using System;
using Selmelio.Core;
using Selmelio.Mvc.Controllers;
using Selmelio.Mvc;

namespace Selmelio.Module.APIServer
{
	public class APIRequestv2 : APIRequest
	{
		private const string _BaseUrl = "/api/v2";

		public APIRequestv2(
			HttpContext httpContext,
			iWebsite website
		) : base(httpContext, website, 2)
		{ }

		/// <summary>
		/// Used by the routes, which receive only the context, so the website comes from
		/// Website.INSTANCE.
		/// </summary>
		private APIRequestv2(HttpContext httpContext) : this(httpContext, Website.INSTANCE) { }

		public override bool GetData<T>(out T data, out string errorMessage) where T : class
		{
			if (RawText.IsEmpty())
			{
				errorMessage = $@"could not deserialize data because there was no data sent in the post request";
				data = null;
				return false;
			}
			try
			{
				data = JsonConvert.DeserializeObject<T>(RawText);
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

		public APIRequestv2 SetErrorMessage(System.Net.HttpStatusCode code, string errorMessage)
		{
			SetErrorMessage(errorMessage);
			// The status is set after the error is recorded; returning this lets a handler chain
			// the call.
			HttpContext.Response.StatusCode = (int)code;
			return this;
		}

		public override string GetBaseUrl() => _BaseUrl;


		#region Hook Callback

		internal static void AddRoute(AttributeHooksController<APIRequestAttribute, APIRequest>.ICallback callback)
		{
			// Example: the action /orders/ becomes orders and the route /api/v2/orders/.
			var action = callback.Attribute.Action.StripStarting("/").StripTrailing("/");
			PagesController.AddHandler("/api/v2/" + action + "/", async context =>
			{
				var req = new APIRequestv2(context) { Action = action };
				await req.Handle();
			});
		}


		#endregion

	}
}

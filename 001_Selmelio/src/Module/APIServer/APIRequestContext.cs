/*
 * Turns an incoming HTTP context into a version-specific API request and hands it to that
 * request's Handle; an unknown version is logged and no response is written here.
 */
using Selmelio.Mvc.Controllers;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;

using System.Threading.Tasks;

namespace Selmelio.Module.APIServer
{
	public class APIRequestContext
	{
		public Sitepages.CMS.iWebsite WEBSITE { get; }

		internal APIRequestContext(Sitepages.CMS.iWebsite website)
		{
			WEBSITE = website;
			Logger = WEBSITE.SERVICE.GetLogger(this);
		}

		private Sitepages.CMS.ConsoleLogger Logger { get; }

		public async Task Handle(HttpContext httpContext, int version)
		{
			if (!CreateRequest(httpContext, version, out var req))
			{ return; }
			await req.Handle();
		}

		private bool CreateRequest(HttpContext httpContext, int version, out APIRequest req)
		{
			req = null;
			switch (version)
			{
				case 1:
					req = new APIRequest(httpContext, WEBSITE, 1);
					break;
				case 2:
					// The action of a version 2 call is the rest of its path, as AddRoute names it.
					req = new APIRequestv2(httpContext, WEBSITE);
					// Example: the path /api/v2/users/list/ minus the base /api/v2 is
					// /users/list/, which trims to users/list.
					req.Action = httpContext.Request.Path.Value.Substring(req.GetBaseUrl().Length).Trim('/');
					break;
				default:
					// Returning false makes Handle return without touching the response.
					Logger.Important($"failed to create request - invalid version [{version}].");
					return false;
			}
			return req != null;
		}
	}
}

/*
 * Routes requests for one website: each call builds a fresh WebsiteRequest for the context and
 * runs its Process. Handle404 and Search preset Action to a fixed name, so the query's action
 * field is not read.
 */
using Selmelio.Module.Pages3;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace Selmelio.Sitepages.CMS
{
	public class PublicRequestContext : iRequestContext
	{
		public const string JsonContentType = "application/json";
		public iWebsite WEBSITE { get; }

		public PublicRequestContext(iWebsite website)
		{
			WEBSITE = website;
		}
		public Task Handle(HttpContext httpContext)
		{
			return new WebsiteRequest(httpContext, WEBSITE).Process();
		}
		public Task Handle404(HttpContext httpContext)
		{
			return new WebsiteRequest(httpContext, WEBSITE)
			{
				Action = "404"
			}.Process();
		}
		public Task Search(HttpContext httpContext)
		{
			return new WebsiteRequest(httpContext, WEBSITE)
			{
				Action = "search-page-html"
			}.Process();
		}
	}

}

/*
 * Holds the request contexts of one website. The API and public contexts are created through the
 * website's GetLazy on the first read of their property, while ArgyleFox is looked up anew on
 * every access.
 */
using Selmelio.Module.APIServer;
using Selmelio.Module.SolriVan;
using System;

namespace Selmelio.Sitepages.CMS
{
	public class RequestContexts
	{
		private iWebsite Website { get; }

		public RequestContexts(iWebsite website)
		{
			this.Website = website;
			// This factory uses the constructor argument and the public one uses the stored
			// property; both are the same website.
			_APIv1RequestContext = this.Website.GetLazy<APIRequestContext>(() => { return new APIRequestContext(website); });
			_Public = Website.GetLazy<PublicRequestContext>(() => { return new PublicRequestContext(this.Website); });
		}
		public ArgyleFoxRequestContext ArgyleFox => Selmelio.Module.SolriVan.APIExtensions.ArgyleFoxAPI(Website).RequestContext;
		private Lazy<APIRequestContext> _APIv1RequestContext { get; }
		public APIRequestContext APIv1RequestContext { get { return _APIv1RequestContext.Value; } }
		private Lazy<PublicRequestContext> _Public { get; }
		public PublicRequestContext Public { get { return _Public.Value; } }
	}
}

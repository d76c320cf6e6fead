/*
 * Handles each HTTP request by building an ArgyleFoxRequest for this website and returning its
 * Process task.
 */
using System.Threading.Tasks;

using Selmelio.Module.SolriVan;

using Microsoft.AspNetCore.Http;

namespace Selmelio.Sitepages.CMS {
    public class ArgyleFoxRequestContext : iRequestContext {

        public iWebsite WEBSITE { get; }

        public ArgyleFoxRequestContext(iWebsite website) {
            WEBSITE = website;
        }

        /// <summary>
        /// The task is returned without awaiting, so its errors surface to whoever awaits it.
        /// </summary>
        public Task Handle(HttpContext httpContext) {
            var request = new ArgyleFoxRequest(httpContext, WEBSITE);
            return request.Process();
        }
    }
}

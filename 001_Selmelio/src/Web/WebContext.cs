using Microsoft.AspNetCore.Hosting;
using Selmelio.Core;
using Selmelio.Core.Context;

namespace Selmelio.Web
{
    /// <summary>
    /// The context of the web application: its root is the web root of the host (the folder the
    /// static files are served from), or "wwwroot" under the content root when the host has none
    /// yet.
    /// </summary>
    public class WebContext : Default
    {
        public WebContext(IWebHostEnvironment environment) : base(RootOf(environment))
        {
            ENVIRONMENT = environment;
        }

        public IWebHostEnvironment ENVIRONMENT { get; }

        private static string RootOf(IWebHostEnvironment environment)
        {
            return environment.WebRootPath.OrDefault(Path.Combine(environment.ContentRootPath, "wwwroot"));
        }
    } // WebContext
} // Selmelio.Web

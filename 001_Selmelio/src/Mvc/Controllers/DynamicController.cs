using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Mvc.Controllers
{
    /// <summary>
    /// Serves every request that no other endpoint matches (the application maps it as the
    /// fallback, action "Handle"), through the request contexts of the site:
    /// - a path registered with PagesController.AddHandler runs its handler;
    /// - "/remote/apiv1/..." is an API request of version 1, "/api/v2/..." one of version 2;
    /// - "/remote/..." is a website request ("?action=NAME" runs the [WebsiteRequest("NAME")]
    ///   handlers);
    /// - "/cms/..." is a back-office request;
    /// - any other path is not found: a website request of action "404", answered with 404
    ///   unless a handler of that action says otherwise.
    /// </summary>
    public class DynamicController : ControllerBase
    {
        public const string RemotePath = "/remote";
        public const string APIv1Path = "/remote/apiv1";
        public const string APIv2Path = "/api/v2";
        public const string BackOfficePath = "/cms";

        private static iWebsite WEBSITE => Website.INSTANCE;

        /// <summary>
        /// True for the path itself and for paths below it: "/remote" holds "/remote" and
        /// "/remote/x", not "/remotely".
        /// </summary>
        private static bool IsUnder(string path, string root)
        {
            return path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
        }

        public async Task Handle()
        {
            var httpContext = HttpContext;
            var path = httpContext.Request.Path.Value ?? "/";

            if (PagesController.GetHandler(path, out var handler))
            {
                await handler(httpContext);
                return;
            }

            var contexts = WEBSITE.RequestContexts;

            if (IsUnder(path, APIv1Path))
            {
                await contexts.APIv1RequestContext.Handle(httpContext, 1);
                return;
            }
            if (IsUnder(path, APIv2Path))
            {
                await contexts.APIv1RequestContext.Handle(httpContext, 2);
                return;
            }
            if (IsUnder(path, RemotePath))
            {
                await contexts.Public.Handle(httpContext);
                return;
            }
            if (IsUnder(path, BackOfficePath))
            {
                await contexts.ArgyleFox.Handle(httpContext);
                return;
            }

            httpContext.Response.StatusCode = StatusCodes.Status404NotFound;
            await contexts.Public.Handle404(httpContext);
        }
    } // DynamicController
} // Selmelio.Mvc.Controllers

namespace Selmelio.Mvc.Controllers
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Mvc.ApplicationParts;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Makes sure the assembly of DynamicController is a part of the application, so the
    /// fallback to it finds the controller whatever other parts were added.
    /// </summary>
    public static class DynamicControllerStartup
    {
        [WebApplicationBuilderStartup]
        public static void AddDynamicController(WebApplicationBuilder builder)
        {
            var partManager = builder.Services.AddControllers().PartManager;
            var assembly = typeof(DynamicController).Assembly;
            if (!partManager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == assembly))
            {
                partManager.ApplicationParts.Add(new AssemblyPart(assembly));
            }
        }
    } // DynamicControllerStartup
} // Selmelio.Mvc.Controllers

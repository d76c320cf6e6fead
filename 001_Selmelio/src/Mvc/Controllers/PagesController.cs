using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;

namespace Selmelio.Mvc.Controllers
{
    /// <summary>
    /// Handlers of fixed paths ("/api/v2/get-items/") that the dynamic controller runs before
    /// anything else. Paths match in any case, with or without their trailing slash.
    /// </summary>
    public static class PagesController
    {
        private static ConcurrentDictionary<string, Func<HttpContext, Task>> Handlers { get; } = new ConcurrentDictionary<string, Func<HttpContext, Task>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// "/api/v2/x", "/api/v2/x/" and "api/v2/x" all give "/api/v2/x/".
        /// </summary>
        private static string Normalize(string path)
        {
            path = (path ?? string.Empty).Replace('\\', '/');
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            return path.EndsWith("/") ? path : path + "/";
        }

        /// <summary>
        /// A later handler for the same path replaces the earlier one.
        /// </summary>
        public static void AddHandler(string path, Func<HttpContext, Task> handler)
        {
            Handlers[Normalize(path)] = handler;
        }

        public static bool GetHandler(string path, out Func<HttpContext, Task> handler)
        {
            return Handlers.TryGetValue(Normalize(path), out handler);
        }
    } // PagesController
} // Selmelio.Mvc.Controllers

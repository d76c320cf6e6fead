/*
 * Stores the per-request ArgyleFoxRequest in HttpContext.Items under a fixed key and reads it back
 * with a cast, so both methods must use the same key.
 */
using Microsoft.AspNetCore.Http;

namespace Selmelio.Module.SolriVan;

public static class ArgyleFoxRequestExtensions
{
    public static HttpContext WithArgyleFoxRequest(this HttpContext httpContext, ArgyleFoxRequest req)
    {
        httpContext.Items["ArgyleFoxRequest"] = req;
        return httpContext;
    }

    public static ArgyleFoxRequest ArgyleFoxRequest(this HttpContext httpContext)
    {
        return (ArgyleFoxRequest)httpContext.Items["ArgyleFoxRequest"];
    }
}

/*
 * Turns a website request into a JSON ContentResult; the error overload first sets the message on
 * the request, then serializes it the same way.
 */
using Selmelio.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Selmelio.Sitepages.CMS;

public static class WebsiteRequestExtensions
{
    public static IActionResult ToIActionResult(this iWebsiteRequest req)
    {
        return new ContentResult()
        {
            Content = req.ToJson(),
            ContentType = MediaTypeHeaderValue.Parse("application/json")?.ToString()
        };
    }

    public static IActionResult ToIActionResult(
        this iWebsiteRequest req,
        string errorMessage
        )
    {
        req.SetErrorMessage(errorMessage);

        return req.ToIActionResult();
    }
}

/*
 * Extracts the bearer token from a request's Authorization header and returns an AsyncResult that
 * holds either a BearerToken or an error message string.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS;

public class BearerToken
{
    public BearerToken(string token)
    {
        Token = token;
    }

    public string Token { get; }

    public static AsyncResult<BearerToken> Parse(Microsoft.AspNetCore.Http.HttpContext context)
    {
        // A missing header reads as an empty string, which the first check turns into an error.
        var authHeader = context.Request.Headers["Authorization"].ToString();

        //
        // Check if provided
        //

        if (authHeader.IsEmpty())
        {
            return new AsyncResult<BearerToken>("you must supply an authorization header");
        }

        //
        // Check format of AuthorizationHeader
        //

        if (authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == false)
        {
            return new AsyncResult<BearerToken>("invalid authorization header");
        }

        //
        // Check AudioToken
        //

        string audioToken = authHeader.Substring("Bearer ".Length).Trim();

        try
        {
            // The scheme match ignores case and the remainder is trimmed, so "bearer  abc " yields
            // "abc", while "Bearer   " trims to empty and fails here.
            if (audioToken.IsEmpty())
            {
                return new AsyncResult<BearerToken>("no bearer token received");
            }

            return new AsyncResult<BearerToken>(new BearerToken(audioToken));
        }
        catch
        {
            return new AsyncResult<BearerToken>("fatal error reading authorization header");
        }
    }
}

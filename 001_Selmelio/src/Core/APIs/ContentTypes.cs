/*
 * Holds the MIME type strings for JSON and URL-encoded form content.
 */
namespace Selmelio.Core.APIs;
public static class ContentTypes
{
    public const string Json = "application/json";
    public const string FormUrlEncoded = "application/x-www-form-urlencoded";
}

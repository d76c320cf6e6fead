using Newtonsoft.Json.Linq;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// API keys made by a signed-in user in the back office's API Server Manager, and the calls an
/// outside client makes with their token in X-Authorization.
/// </summary>
public static class APIServerKeys
{
    public const string Manager = "APIServerManager";
    public const string KeyManager = "APIKeyManager";

    /// <summary>
    /// The row of the key of that name in the API Keys tab.
    /// </summary>
    public static async Task<TableRow> Row(BackOfficeViews views, string name) =>
        Rows(await views.Tab(Manager, "APIKeys")).Single(r => r.Html.Contains(">" + name + "</a>"));

    /// <summary>
    /// A new key, its capabilities a whitelist of the capability types named, its IP addresses a
    /// whitelist or a blacklist (both empty); its id and its token.
    /// </summary>
    public static async Task<(int Id, string Token)> Create(BackOfficeViews views, string name, bool ipWhitelist, params string[] capabilities)
    {
        await views.Open(Manager);
        await views.Call(Manager + "-CreateAPIKey", "", new() { ["name"] = name, ["capabilitiesaccessmode"] = "1", ["ipaddressaccessmode"] = ipWhitelist ? "1" : "0" });
        var id = (await Row(views, name)).Id;
        var token = (string)(await views.Call(Manager + "-ViewToken", "linkid=" + id))["message"];
        await views.Open(KeyManager, "appid=" + id);
        foreach (var capability in capabilities)
            await views.Call(KeyManager + "-toggle", $"appid={id}&tab=Capabilities&column=0&active=1&linkid=" + Selmelio.Core.StringExtensions.ToMD5(capability));
        return (id, token);
    }

    /// <summary>
    /// The JSON answer of a POST of the content to the URL, with the token when one is given.
    /// </summary>
    public static async Task<JObject> Post(HttpClient http, string url, string token, HttpContent content)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        if (token != null) request.Headers.Add("X-Authorization", token);
        return JObject.Parse(await (await http.SendAsync(request)).Content.ReadAsStringAsync());
    }
}

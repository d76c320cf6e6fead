// Stand-in for the sign-in server of the back office's RealityEngine authenticator
// (https://console.realityhub.example/remote/apiv1). It answers the actions re-user-authenticate
// and re-user-update (a JSON body in the form field "data", the key in X-Authorization) from the
// accounts of the data file it is started with.
// Start: dotnet run --project stubs/RealityEngine -- --data <accounts.json> --urls <url>
using System.Text.Json;

namespace RealityEngine;

public static class Server
{
    public static void Main(string[] args)
    {
        Create(args, out _).Run();
    }

    public static WebApplication Create(string[] args, out Store store)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var data = app.Configuration["data"] ?? throw new ArgumentException("--data <accounts.json> is required");
        var s = store = Store.Load(data);

        app.MapPost("/remote/apiv1", async (HttpRequest request) =>
        {
            if (!s.APIKeys.Contains(request.Headers["X-Authorization"].ToString()))
                return Results.Json(new { status = "ERROR", message = "Invalid API key" });
            var form = await request.ReadFormAsync();
            var body = JsonDocument.Parse(form["data"].ToString().OrIfEmpty("{}")).RootElement;
            switch (request.Query["action"].ToString())
            {
                case "re-user-authenticate":
                    var account = s.Authenticate(Text(body, "Email"), FromBase64(Text(body, "Password")));
                    return account == null
                        ? Results.Json(new { status = "OK", data = new { result = false, message = "The email address or the password is incorrect." } })
                        : Results.Json(new { status = "OK", data = new { result = true, user = account.ToUser(), groups = account.Groups } });
                case "re-user-update":
                    return body.TryGetProperty("Data", out var user) && s.Update(user)
                        ? Results.Json(new { status = "OK", IsSuccessful = true })
                        : Results.Json(new { status = "ERROR", message = "No account has that email address" });
                default:
                    return Results.Json(new { status = "ERROR", message = "Unknown action" });
            }
        });

        return app;
    }

    private static string OrIfEmpty(this string value, string other) => string.IsNullOrEmpty(value) ? other : value;

    internal static string Text(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static string FromBase64(string value)
    {
        try { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value ?? "")); }
        catch (FormatException) { return null; }
    }
}

// Stand-in for the maker's portal (https://portal.example/remote) and client API
// (https://api.service.example/api/), the remote services PlcServer calls. It answers from what
// its Store holds. Start: dotnet run --project stubs/Portal -- --data <accounts.json> --urls <url>
using System.Text.Json;
using PlcServer.ObjectModel;

namespace Portal;

public static class Portal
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

        app.MapGet("/remote", (HttpRequest request) =>
        {
            if (!s.Accounts.TryGetValue(Bearer(request) ?? "", out var account))
                return Results.Json(new { status = "ERROR", message = "Invalid API key" });
            switch (request.Query["action"].ToString())
            {
                case "draririx-api-presses":
                    return Results.Json(new { status = "OK", data = account.Presses });
                case "draririx-api-press":
                    var press = account.Presses.FirstOrDefault(p => p.Id.ToString() == request.Query["linkid"].ToString());
                    return press == null
                        ? Results.Json(new { status = "ERROR", message = "Press not found" })
                        : Results.Json(new { status = "OK", data = press });
                default:
                    return Results.Json(new { status = "ERROR", message = "Unknown action" });
            }
        });

        app.MapPost("/api/client", (HttpRequest request, CreateClientRequest body) =>
        {
            if (!s.Accounts.ContainsKey(Bearer(request) ?? ""))
                return Results.Json(new { message = "Invalid account API key" }, statusCode: 401);
            if (string.IsNullOrEmpty(body?.MachineId))
                return Results.Json(new { message = "MachineId is required" }, statusCode: 400);
            var client = s.Register(Bearer(request), body);
            return Results.Json(new { data = new CreateClientResponse { Id = client.Id, APIKey = client.APIKey } });
        });

        app.MapGet("/api/client/vpn/config", (HttpRequest request) =>
        {
            if (!s.Clients.TryGetValue(Bearer(request) ?? "", out var client))
                return Results.Json(new { message = "Invalid client API key" }, statusCode: 401);
            return Results.Json(new { data = new VPNConfigResponse(s.VPNConfig(client), client.IpAddress) });
        });

        app.MapPost("/api/client/press/messages", (HttpRequest request, Message[] messages) =>
        {
            var press = s.FindPress(Bearer(request));
            if (press == null)
                return Results.Json(new { message = "Invalid press API key" }, statusCode: 401);
            if (!s.Clients.TryGetValue(request.Headers["X-Client-Authorization"].ToString(), out var client))
                return Results.Json(new { message = "Invalid client API key" }, statusCode: 401);
            foreach (var message in messages)
                s.Messages.Enqueue(new ReceivedMessage { PressId = press.Id, ClientId = client.Id, Message = message });
            return Results.Json(new { message = $"Received {messages.Length} messages for press {press.Id}" });
        });

        return app;
    }

    private static string Bearer(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") ? header.Substring(7) : null;
    }
}

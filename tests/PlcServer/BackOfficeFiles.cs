using System.Net;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace Tests.PlcServer;

/// <summary>
/// Back-office calls (/cms/?action=...) of the signed-in admin, the files of the site's web root,
/// and images made for the tests.
/// </summary>
public sealed class BackOfficeFiles(PlcServerProgram program, string sid)
{
    public static async Task<BackOfficeFiles> SignIn(PlcServerProgram program) => new(program, await program.SignIn());

    public string Url(string action, string query = "") => $"cms/?action={action}&sid={sid}" + (query == "" ? "" : "&" + query);

    /// <summary>
    /// The answer of an action: GET without content, else POST of the content.
    /// </summary>
    public async Task<HttpResponseMessage> Send(string action, string query = "", HttpContent content = null) =>
        content == null ? await program.Http.GetAsync(Url(action, query)) : await program.Http.PostAsync(Url(action, query), content);

    public async Task<JObject> Json(string action, string query = "", HttpContent content = null) =>
        JObject.Parse(await (await Send(action, query, content)).Content.ReadAsStringAsync());

    /// <summary>
    /// The settings item of the site: an item every site has, whose fields the tests use.
    /// </summary>
    public async Task<string> SettingsItem() => "spid=cms-settings&linkid=" + (int)(await Json("cms-settings-id"))["data"];

    /// <summary>
    /// The value the item's field holds now, as the back office reads it.
    /// </summary>
    public async Task<string> Value(string item, string field) => (string)(await Json("field", $"{item}&field={field}"))["data"]["value"];

    public static MultipartFormDataContent File(string variable, string name, byte[] bytes) =>
        new() { { new ByteArrayContent(bytes), variable, name } };

    public static FormUrlEncodedContent Form(params (string Name, string Value)[] values) =>
        new(values.Select(v => new KeyValuePair<string, string>(v.Name, v.Value)));

    /// <summary>
    /// The local path of a public path under the program's web root.
    /// </summary>
    public string Local(string publicPath) => Path.Combine(program.Folder, "wwwroot", publicPath.TrimStart('/'));

    public static byte[] Png(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Red);
        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    public static (int Width, int Height) Size(byte[] image)
    {
        using var codec = SKCodec.Create(new MemoryStream(image));
        return (codec.Info.Width, codec.Info.Height);
    }
}

/// <summary>
/// A web server on 127.0.0.1 that answers each path with the bytes given for it, and 404 for others.
/// </summary>
public sealed class TestWebServer : IDisposable
{
    private readonly HttpListener Listener = new();
    public string Root { get; }

    public TestWebServer(Dictionary<string, byte[]> files)
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Root = $"http://127.0.0.1:{port}";
        Listener.Prefixes.Add(Root + "/");
        Listener.Start();
        _ = Task.Run(async () =>
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await Listener.GetContextAsync(); } catch { return; }
                if (files.TryGetValue(context.Request.Url.AbsolutePath, out var bytes))
                    await context.Response.OutputStream.WriteAsync(bytes);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });
    }

    public void Dispose() => Listener.Close();
}

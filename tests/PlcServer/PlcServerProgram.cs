using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// The PlcServer program, started as it is run (dotnet PlcServer.dll) in a folder of its own, on
/// a SQLite file there. Its start waits out the configure step against the missing SQL Server.
/// </summary>
public sealed class PlcServerProgram : IAsyncLifetime
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("plcserver-").FullName;
    public string DatabaseFile => Path.Combine(Folder, "plc.db");
    public HttpClient Http { get; } = new() { BaseAddress = new Uri("http://127.0.0.1:8000/"), Timeout = TimeSpan.FromSeconds(60) };
    public ConcurrentQueue<string> Output { get; private set; } = new();
    private Process Process;

    public const string AccountKey = "account-key-1";
    public static readonly int[] PortalPresses = { 41, 42, 43, 45 };

    /// <summary>
    /// What the portal stand-in holds; it answers https://portal.example and
    /// https://api.service.example (stubs/trust-stubs.sh points them here).
    /// </summary>
    public Portal.Store Portal { get; private set; }

    /// <summary>
    /// The portal stand-in, one for the whole test run, shared by the started program and the
    /// command-line runs; it stops with the test process.
    /// </summary>
    public static Task<Portal.Store> PortalStandIn => StartedPortal.Value;
    private static readonly Lazy<Task<Portal.Store>> StartedPortal = new(StartPortal);

    /// <summary>
    /// The events of the stream from the start of the current run.
    /// </summary>
    public EventStream Events { get; private set; }

    private static async Task<Portal.Store> StartPortal()
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory("portal-").FullName, "accounts.json");
        File.WriteAllText(data, Newtonsoft.Json.JsonConvert.SerializeObject(new[]
        {
            new { APIKey = AccountKey, Presses = PortalPresses.Select(i => new { Id = i, APIKey = "press-key-" + i }) }
        }));
        var app = global::Portal.Portal.Create(new[]
        {
            "--data", data, "--urls", "https://127.0.0.1:443", "--Logging:LogLevel:Default=Warning",
            "--Kestrel:Certificates:Default:Path=/etc/ssl/backend-stubs/stubs.pfx", "--Kestrel:Certificates:Default:Password="
        }, out var store);
        await app.StartAsync();
        return store;
    }

    private PortalClient Registered;

    /// <summary>
    /// The account key goes through the program's own route, which registers this machine with the
    /// portal and brings the tunnel up; then the admin's password is changed on the command line
    /// while the program is stopped, since the program keeps its users in memory, and the program
    /// is started again, its tunnel from the stored configuration.
    /// </summary>
    public async Task<PortalClient> EnsureRegistered()
    {
        if (Registered != null) return Registered;
        var response = await Http.PostAsync("api/messages/apikey", Json(new { APIKey = AccountKey }));
        Assert.Equal(200, (int)response.StatusCode);
        var client = Portal.Clients[Table("plcserversettings").FirstOrCreate().Get("clientapikey")];
        await Stop();
        (ChangePasswordOutput, _) = await Run($"{AdminEmail}\nsecond-secret\n", "-action", "change-password");
        AdminPassword = "second-secret";
        await Start();
        return Registered = new PortalClient(client.Id, client.APIKey, client.IpAddress);
    }

    /// <summary>
    /// This machine's id as the registry stand-in gives it: /etc/machine-id written as a GUID.
    /// </summary>
    public static string MachineGuid => Guid.ParseExact(File.ReadAllText("/etc/machine-id").Trim(), "N").ToString();

    public record PortalClient(string Id, string APIKey, string IpAddress);

    public static StringContent Json(object value) =>
        new(Newtonsoft.Json.JsonConvert.SerializeObject(value), System.Text.Encoding.UTF8, "application/json");

    public static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    public static string Dll
    {
        get
        {
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            return Path.Combine(Root, "003_PlcServer", "bin", configuration, "net10.0", "PlcServer.dll");
        }
    }

    /// <summary>
    /// More of the program's settings (section ArgyleFox), by name, e.g. DestinationFolder.
    /// </summary>
    public Dictionary<string, string> Settings { get; } = new();

    public Process StartProcess(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        info.ArgumentList.Add(Dll);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        info.Environment["ArgyleFox__Database__Type"] = "Selmelio.Database.SqLiteDatabase";
        info.Environment["ArgyleFox__Database__Server"] = DatabaseFile;
        info.Environment["ArgyleFox__Database__Password"] = "";
        foreach (var setting in Settings) info.Environment["ArgyleFox__" + setting.Key] = setting.Value;
        return Process.Start(info);
    }

    /// <summary>
    /// Runs the program with a command line to its end; its output and exit code.
    /// </summary>
    public async Task<(string Output, int ExitCode)> Run(string input, params string[] args)
    {
        using var process = StartProcess(args);
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        if (input != null) await process.StandardInput.WriteAsync(input);
        process.StandardInput.Close();
        await process.WaitForExitAsync().WaitAsync(TimeSpan.FromMinutes(6));
        return (await output + await error, process.ExitCode);
    }

    public async Task Start()
    {
        Output = new ConcurrentQueue<string>();
        Process = StartProcess();
        Process.OutputDataReceived += (_, e) => { if (e.Data != null) Output.Enqueue(e.Data); };
        Process.ErrorDataReceived += (_, e) => { if (e.Data != null) Output.Enqueue(e.Data); };
        Process.BeginOutputReadLine();
        Process.BeginErrorReadLine();
        var until = DateTime.UtcNow.AddMinutes(6);
        while (!Output.Any(l => l.Contains("Application started")))
        {
            if (Process.HasExited || DateTime.UtcNow > until)
                throw new Exception("PlcServer did not start:\n" + string.Join("\n", Output));
            await Task.Delay(500);
        }
        Events = await OpenStream();
        VpnStatusAtStart.Add(Events.WaitFor("vpn-connection-status", e => true, 20));
    }

    /// <summary>
    /// The first VPN status of each run, in the order of the runs.
    /// </summary>
    public List<JObject> VpnStatusAtStart { get; } = new();

    public async Task Stop()
    {
        Events?.Dispose();
        if (Process == null || Process.HasExited) return;
        Process.Kill(true);
        await Process.WaitForExitAsync();
        Process.Dispose();
    }

    public async Task Restart()
    {
        await Stop();
        await Start();
    }

    public const string AdminEmail = "admin@plc.example";

    /// <summary>
    /// The admin's password: set by create-user before the first run, changed by change-password
    /// before the run after the registration.
    /// </summary>
    public string AdminPassword { get; private set; } = "first-secret";

    public string CreateUserOutput { get; private set; }
    public string ChangePasswordOutput { get; private set; }

    private WebApplication SignInServerApp;

    /// <summary>
    /// The SMTP server the program's mail goes to once its email settings point at it.
    /// </summary>
    public SmtpServer Smtp { get; private set; }

    public async Task InitializeAsync()
    {
        Portal = await PortalStandIn;
        SignInServerApp = await SignInServer.Start(Folder);
        await (Smtp = new SmtpServer(Folder)).Start();
        (CreateUserOutput, _) = await Run($"{AdminEmail}\nAda\nLovelace\n{AdminPassword}\n", "-action", "create-user");
        await Start();
        FirstSignIn = await Authenticate(AdminEmail, AdminPassword);
    }

    /// <summary>
    /// The admin's sign-in on the first run, with the password create-user gave.
    /// </summary>
    public JObject FirstSignIn { get; private set; }

    /// <summary>
    /// Signs the admin in; the session id.
    /// </summary>
    public async Task<string> SignIn() => (string)(await Authenticate(AdminEmail, AdminPassword))["sid"];

    /// <summary>
    /// The answer (data) of the sign-in action; the password goes base64, as the sign-in page sends it.
    /// </summary>
    public async Task<JObject> Authenticate(string email, string password)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["password"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)) });
        var response = await Http.PostAsync("remote/?action=backend-authenticate", form);
        return (JObject)JObject.Parse(await response.Content.ReadAsStringAsync())["data"];
    }

    public async Task DisposeAsync()
    {
        await Stop();
        Http.Dispose();
        if (SignInServerApp != null) await SignInServerApp.DisposeAsync();
        if (Smtp != null) await Smtp.DisposeAsync();
    }

    public Selmelio.Database.Ado.DatabaseTable Table(string name) =>
        new Selmelio.Database.Ado.SqliteDatabase(new FileInfo(DatabaseFile)).Tables.GetOrCreate(name);

    /// <summary>
    /// A 46-byte telegram: every field in BCD, two digits a byte (press id 2 bytes, counter 4,
    /// message type 2, item count 2, then per item an id of 2 and a value of 4).
    /// </summary>
    public static byte[] Telegram(int pressId, int counter, int messageType, int count, params (int Id, int Value)[] items)
    {
        var bytes = new List<byte>();
        void Add(long value, int size)
        {
            var digits = value.ToString().PadLeft(size * 2, '0');
            for (int i = 0; i < digits.Length; i += 2) bytes.Add(Convert.ToByte(digits.Substring(i, 2), 16));
        }
        Add(pressId, 2); Add(counter, 4); Add(messageType, 2); Add(count, 2);
        foreach (var item in items) { Add(item.Id, 2); Add(item.Value, 4); }
        return bytes.Concat(new byte[46 - bytes.Count]).ToArray();
    }

    public static async Task<TcpClient> SendTelegrams(params byte[][] telegrams)
    {
        var client = new TcpClient();
        await client.ConnectAsync("127.0.0.1", 1104);
        foreach (var telegram in telegrams) await client.GetStream().WriteAsync(telegram);
        return client;
    }

    /// <summary>
    /// Reads the program's event stream (data: {json} lines) from now on.
    /// </summary>
    public async Task<EventStream> OpenStream()
    {
        var response = await Http.GetAsync("api/messages/stream", HttpCompletionOption.ResponseHeadersRead);
        return new EventStream(response);
    }
}

public sealed class EventStream : IDisposable
{
    private readonly HttpResponseMessage Response;
    private readonly BlockingCollection<JObject> Events = new();
    public string ContentType => Response.Content.Headers.ContentType?.MediaType ?? string.Join(",", Response.Content.Headers.GetValues("Content-Type"));

    public EventStream(HttpResponseMessage response)
    {
        Response = response;
        _ = Task.Run(async () =>
        {
            try
            {
                using var reader = new StreamReader(await response.Content.ReadAsStreamAsync());
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                    if (line.StartsWith("data: ")) Events.Add(JObject.Parse(line.Substring(6)));
            }
            catch { }
        });
    }

    /// <summary>
    /// The first event from now on of that type that matches, within the time.
    /// </summary>
    public JObject WaitFor(string type, Func<JObject, bool> match, int seconds = 30)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (Events.TryTake(out var e, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            if ((string)e["Type"] == type && match(e)) return e;
        throw new TimeoutException($"no {type} event in {seconds} s");
    }

    public void Dispose() => Response.Dispose();
}

[CollectionDefinition(Name)]
public class PlcServerCollection : ICollectionFixture<PlcServerProgram>, ICollectionFixture<StartedCaller>
{
    public const string Name = "PlcServer";
}

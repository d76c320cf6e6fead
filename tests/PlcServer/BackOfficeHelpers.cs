using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// The sign-in server stand-in of the RealityEngine authenticator (stubs/RealityEngine), which
/// PlcServer turns on at its start: it answers https://console.realityhub.example (127.0.0.2) from
/// these accounts.
/// </summary>
public static class SignInServer
{
    public const string MemberEmail = "ops@realityhub.example";
    public const string MemberPassword = "remote-secret";
    public const string OutsiderEmail = "guest@realityhub.example";
    public const string OutsiderPassword = "guest-secret";

    public static async Task<WebApplication> Start(string folder)
    {
        var data = Path.Combine(folder, "realityengine.json");
        File.WriteAllText(data, Newtonsoft.Json.JsonConvert.SerializeObject(new
        {
            APIKeys = new[] { "YOUR_AUTHENTICATE_API_KEY", "YOUR_UPDATE_USER_API_KEY" },
            Accounts = new[]
            {
                new { Email = MemberEmail, Password = MemberPassword, FirstName = "Grace", LastName = "Hopper", Groups = new[] { "argylefoxusers" } },
                new { Email = OutsiderEmail, Password = OutsiderPassword, FirstName = "Guest", LastName = "User", Groups = new string[0] }
            }
        }));
        var app = global::RealityEngine.Server.Create(new[]
        {
            "--data", data, "--urls", "https://127.0.0.2:443", "--Logging:LogLevel:Default=Warning",
            "--Kestrel:Certificates:Default:Path=/etc/ssl/backend-stubs/stubs.pfx", "--Kestrel:Certificates:Default:Password="
        }, out _);
        await app.StartAsync();
        return app;
    }
}

/// <summary>
/// Requests of the back office, as the sign-in page, the back-office page and the emailed links
/// make them.
/// </summary>
public static class BackOffice
{
    /// <summary>
    /// A client of the program whose requests come from the given loopback address.
    /// </summary>
    public static HttpClient From(string ipAddress, Uri baseAddress) => new(new SocketsHttpHandler
    {
        ConnectCallback = async (context, cancel) =>
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Parse(ipAddress), 0));
            await socket.ConnectAsync(IPAddress.Parse(context.DnsEndPoint.Host), context.DnsEndPoint.Port, cancel);
            return new NetworkStream(socket, true);
        }
    }) { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(60) };

    /// <summary>
    /// The answer (data) of the sign-in action; the password goes base64.
    /// </summary>
    public static async Task<JObject> Authenticate(HttpClient http, string email, string password)
    {
        var answer = await Post(http, "backend-authenticate", ("email", email), ("password", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password))));
        return (JObject)answer["data"];
    }

    public static async Task<JObject> Post(HttpClient http, string action, params (string Name, string Value)[] form)
    {
        var response = await http.PostAsync("remote/?action=" + action, new FormUrlEncodedContent(form.Select(f => KeyValuePair.Create(f.Name, f.Value))));
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    public static async Task<JObject> Get(HttpClient http, string action, string sid = null) =>
        JObject.Parse(await http.GetStringAsync("remote/?action=" + action + (sid == null ? "" : "&sid=" + sid)));

    /// <summary>
    /// The bodies of the emails of that subject the program queued, the latest first. With no SMTP
    /// server set, every email stays in the queue (table emailqueue) with its error. Read only once
    /// the program sent one: a table made from here would lack the columns the program gives it.
    /// </summary>
    public static string[] Mail(PlcServerProgram program, string subject) =>
        program.Table("emailqueue").Query(new() { ["name"] = subject }, 0)
            .OrderByDescending(r => r.Get<int>("id")).Select(r => r.Get("body")).ToArray();

    public static string Match(string text, string pattern) => Regex.Match(text, pattern).Groups[1].Value;
}

/// <summary>
/// tests/BackOfficeCaller: a program of the tests that starts the framework as PlcServer does and
/// serves a controller derived from ArgyleFoxRequestController, on http://127.0.0.1:8001, on a
/// SQLite file of its own.
/// </summary>
public sealed class BackOfficeCallerProgram : IAsyncDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("backofficecaller-").FullName;
    public HttpClient Http { get; } = new() { BaseAddress = new Uri("http://127.0.0.1:8001/"), Timeout = TimeSpan.FromSeconds(60) };
    private Process Process;
    private readonly List<string> Output = new();

    private static string Dll
    {
        get
        {
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            return Path.Combine(PlcServerProgram.Root, "tests", "BackOfficeCaller", "bin", configuration, "net10.0", "BackOfficeCaller.dll");
        }
    }

    private Process StartProcess(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        info.ArgumentList.Add(Dll);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        info.Environment["ArgyleFox__Database__Type"] = "Selmelio.Database.SqLiteDatabase";
        info.Environment["ArgyleFox__Database__Server"] = Path.Combine(Folder, "caller.db");
        info.Environment["ArgyleFox__Database__Password"] = "";
        return Process.Start(info);
    }

    /// <summary>
    /// Makes a user with the program's create-user, then starts the program.
    /// </summary>
    public async Task Start(string email, string password)
    {
        using (var create = StartProcess("-action", "create-user"))
        {
            var output = create.StandardOutput.ReadToEndAsync();
            var error = create.StandardError.ReadToEndAsync();
            await create.StandardInput.WriteAsync($"{email}\nCal\nLer\n{password}\n");
            create.StandardInput.Close();
            await create.WaitForExitAsync().WaitAsync(TimeSpan.FromMinutes(3));
            Assert.Contains("The user account was created successfully.", await output + await error);
        }
        Process = StartProcess();
        Process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
        Process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
        Process.BeginOutputReadLine();
        Process.BeginErrorReadLine();
        var until = DateTime.UtcNow.AddMinutes(3);
        while (true)
        {
            lock (Output) if (Output.Any(l => l.Contains("Application started"))) return;
            if (Process.HasExited || DateTime.UtcNow > until)
                lock (Output) throw new Exception("BackOfficeCaller did not start:\n" + string.Join("\n", Output));
            await Task.Delay(500);
        }
    }

    public async ValueTask DisposeAsync()
    {
        Http.Dispose();
        if (Process == null) return;
        if (!Process.HasExited)
        {
            Process.Kill(true);
            await Process.WaitForExitAsync();
        }
        Process.Dispose();
    }
}

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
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

    public static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    private static string Dll
    {
        get
        {
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            return Path.Combine(Root, "003_PlcServer", "bin", configuration, "net10.0", "PlcServer.dll");
        }
    }

    public Process StartProcess(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        info.ArgumentList.Add(Dll);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        info.Environment["ArgyleFox__Database__Type"] = "Selmelio.Database.SqLiteDatabase";
        info.Environment["ArgyleFox__Database__Server"] = DatabaseFile;
        info.Environment["ArgyleFox__Database__Password"] = "";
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
    }

    public async Task Stop()
    {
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

    public Task InitializeAsync() => Start();

    public async Task DisposeAsync()
    {
        await Stop();
        Http.Dispose();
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
public class PlcServerCollection : ICollectionFixture<PlcServerProgram>
{
    public const string Name = "PlcServer";
}

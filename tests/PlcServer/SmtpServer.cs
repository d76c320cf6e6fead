using System.Diagnostics;
using System.Net.Sockets;
using MimeKit;

namespace Tests.PlcServer;

/// <summary>
/// The SMTP server of these machines, Debian's python3-aiosmtpd, on 127.0.0.1:2525: it keeps
/// every message it receives in a Maildir folder.
/// </summary>
public sealed class SmtpServer(string folder) : IAsyncDisposable
{
    public const string Host = "127.0.0.1";
    public const int Port = 2525;
    private string Mailbox { get; } = Path.Combine(folder, "mailbox");
    private Process Process;

    public async Task Start()
    {
        Process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -l {Host}:{Port} -c aiosmtpd.handlers.Mailbox {Mailbox}") { RedirectStandardError = true, RedirectStandardOutput = true });
        for (var until = DateTime.UtcNow.AddSeconds(20); ; await Task.Delay(200))
        {
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(Host, Port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < until && !Process.HasExited) { }
        }
    }

    public async Task Stop()
    {
        if (Process == null || Process.HasExited) return;
        Process.Kill();
        await Process.WaitForExitAsync();
    }

    /// <summary>
    /// The messages received to that address, in the order they came.
    /// </summary>
    public MimeMessage[] To(string address)
    {
        var received = Path.Combine(Mailbox, "new");
        if (!Directory.Exists(received)) return [];
        return Directory.GetFiles(received).Select(f => (File.GetLastWriteTimeUtc(f), MimeMessage.Load(f)))
            .Where(m => m.Item2.To.Mailboxes.Any(a => a.Address == address)).OrderBy(m => m.Item1).Select(m => m.Item2).ToArray();
    }

    public async ValueTask DisposeAsync() => await Stop();
}

/*
 * Listens for PLC connections on TCP port 1104 and reads each connection as a series of fixed
 * 46-byte frames. Each accepted socket gets its own task and an entry in the shared Clients
 * dictionary, and the entry is removed when the socket ends. Each frame is parsed, saved to the
 * messages table and broadcast to SSE listeners. A parse or insert failure is broadcast as an
 * error instead. A 15 second timer also broadcasts whether any PLC is connected and the last press
 * id seen.
 */
using Selmelio.Sitepages.CMS;
using PlcServer.Controllers;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace PlcServer;

public class PlcSocketBackgroundService : BackgroundService
{
    private readonly ILogger<PlcSocketBackgroundService> _logger;
    private const int Port = 1104;
    private const int MessageSize = 46;
    /// <summary>
    /// Static and concurrent because accept, per-client tasks and the status timer touch it from
    /// different threads.
    /// </summary>
    static readonly ConcurrentDictionary<int, Client> Clients = new ConcurrentDictionary<int, Client>();
    /// <summary>
    /// Incremented atomically, so clients get unique ids 1, 2, 3 and so on for the life of the
    /// process.
    /// </summary>
    private static int _clientIdCounter = 0;
    bool IsShuttingDown;
    private const string PulseMessageTypeId = "1004";
    internal static PlcSocketBackgroundService? INSTANCE { get; private set; }
    const double IntervalInSeconds = 15;
    System.Timers.Timer? ProcessorTimer;
    public PlcSocketBackgroundService(ILogger<PlcSocketBackgroundService> logger)
    {
        INSTANCE = this;
        this._logger = logger;
    }
    internal Selmelio.Database.Ado.Database Database => Website.INSTANCE.DATABASE.AdoDatabase;
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        this.ProcessorTimer = this.ProcessorTimerGetter();
        this.ProcessorTimer.Start();
        IsShuttingDown = false;
        var listener = new TcpListener(IPAddress.Any, Port);
        listener.Start();
        _logger.LogInformation("PLC server started on port {Port}", Port);

        try
        {
            while (!IsShuttingDown && !stoppingToken.IsCancellationRequested)
            {
                // Passing the stopping token makes a pending accept throw
                // OperationCanceledException on shutdown, which ends the loop below.
                var tcpClient = await listener.AcceptTcpClientAsync(stoppingToken);
                int clientId = Interlocked.Increment(ref _clientIdCounter);

                var client = new Client(clientId, tcpClient);
                Clients[clientId] = client;
                // Started without awaiting, so the accept loop returns at once to wait for the
                // next connection.
                Task.Factory.StartNew(() => HandleClientAsync(client, stoppingToken), TaskCreationOptions.LongRunning);
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("PLC listener shutting down...");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error in listener");
        }
        finally
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// True while at least one socket is open, because handlers remove their entry when the
    /// connection ends.
    /// </summary>
    public bool IsConnected => Clients.Count > 0;
    /// <summary>
    /// Press id from the most recent valid frame of any client; null until one arrives.
    /// </summary>
    public string? PressId { get; private set; }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // Checked only between accepts; the token is what interrupts an accept that is still
        // waiting.
        IsShuttingDown = true;
        return base.StopAsync(cancellationToken);
    }

    private async Task HandleClientAsync(Client client, CancellationToken token)
    {
        _logger.LogInformation("Client #{ClientId} connected from {Ip}", client.Id, client.IPAddress);

        try
        {
            using (client.TcpClient)
            using (var stream = client.TcpClient.GetStream())
            {
                // One buffer per connection is safe because each frame is fully handled before the
                // next read overwrites it.
                var buffer = new byte[MessageSize];

                while (!token.IsCancellationRequested)
                {
                    int totalRead = 0;
                    // A read may return fewer bytes than asked, so reads repeat until 46 bytes are
                    // in; for example reads of 20 and 26 bytes complete one frame.
                    while (totalRead < MessageSize)
                    {
                        int bytesRead = await stream.ReadAsync(buffer.AsMemory(totalRead, MessageSize - totalRead), token);
                        // A zero-byte read means the peer closed the connection, even in the
                        // middle of a frame.
                        if (bytesRead == 0)
                        {
                            _logger.LogInformation("Client #{ClientId} disconnected", client.Id);
                            return; // client disconnected
                        }
                        totalRead += bytesRead;
                    }

                    await HandlePlcMessage(client, buffer);
                }
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Client #{ClientId} cancelled", client.Id);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error with client #{ClientId}", client.Id);
        }
        finally
        {
            // Runs on every exit path, so IsConnected drops once the last socket ends.
            Clients.TryRemove(client.Id, out _);
        }
    }

    private async Task HandlePlcMessage(Client client, byte[] message)
    {
        _logger.LogInformation("Client #{ClientId} sent message: {Hex}", client.Id, BitConverter.ToString(message));

        // On failure, data and converted may hold partial results, which are included in the
        // broadcast error text.
        if (!Message.Model.From(message, client.IPAddress, out var data, out var error, out var converted))
        {
            error = $"BAD: error={error}, ipaddress={client.IPAddress}, result={data}, length={converted?.Length}";
            _logger.LogWarning(error);

            await MessagesController.SendToStream(error);
            return;
        }
        this.PressId = data.PressId;
        // The message is broadcast only after the insert succeeds; a failed insert broadcasts the
        // error instead.
        var result = await this.Database.InsertNonQueryAsync(Message.Table, data.ToCreate());
        if (!result)
        {
            error = $"Failed to insert message from {client.IPAddress}: {result.ErrorMessage}";
            _logger.LogError(error);

            await MessagesController.SendToStream(error);
            return;
        }

        await MessagesController.SendToStream(data);
    }

    private System.Timers.Timer ProcessorTimerGetter()
    {
        var r = new System.Timers.Timer()
        {
            AutoReset = true,
            Interval = IntervalInSeconds * 1000
        };
        r.Elapsed += async (o, e) =>
        {
            await MessagesController.SendToStream(new ResponsePLCStatus(this.IsConnected, this.PressId));
        };
        return r;
    }
}

// Stand-in for the maker's portal and client API: what the portal holds. Accounts and their presses
// come from the data file the portal is started with; clients, their VPN configurations and the
// messages received are kept while it runs.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using PlcServer.ObjectModel;

namespace Portal;

public class Account
{
    public string APIKey { get; set; }
    public List<Press> Presses { get; set; } = new();
}

public class Client
{
    public string Id { get; set; }
    public string APIKey { get; set; }
    public string AccountKey { get; set; }
    public string MachineId { get; set; }
    public string MachineName { get; set; }
    public string IpAddress { get; set; }
    public string PrivateKey { get; set; }
}

public class ReceivedMessage
{
    public int PressId { get; set; }
    public string ClientId { get; set; }
    public Message Message { get; set; }
}

public class Store
{
    private readonly object Locker = new();
    private int LastHost = 1;

    public Store(IEnumerable<Account> accounts)
    {
        foreach (var account in accounts) Accounts[account.APIKey] = account;
    }

    public static Store Load(string dataFile)
    {
        var accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(dataFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        return new Store(accounts ?? new List<Account>());
    }

    public ConcurrentDictionary<string, Account> Accounts { get; } = new();
    public ConcurrentDictionary<string, Client> Clients { get; } = new();
    public ConcurrentQueue<ReceivedMessage> Messages { get; } = new();
    public string ServerPublicKey { get; } = NewKey();

    public static string NewKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    public Press FindPress(string pressKey) =>
        Accounts.Values.SelectMany(a => a.Presses).FirstOrDefault(p => p.APIKey != null && p.APIKey == pressKey);

    /// <summary>
    /// The account's client for that machine, registered with the next free address of 10.8.0.0/16
    /// when it is new.
    /// </summary>
    public Client Register(string accountKey, CreateClientRequest request)
    {
        lock (Locker)
        {
            var client = Clients.Values.FirstOrDefault(c => c.AccountKey == accountKey && c.MachineId == request.MachineId);
            if (client != null) return client;
            var host = ++LastHost;
            client = new Client
            {
                Id = Guid.NewGuid().ToString("N"),
                APIKey = Guid.NewGuid().ToString("N"),
                AccountKey = accountKey,
                MachineId = request.MachineId,
                MachineName = request.MachineName,
                IpAddress = $"10.8.{host / 256}.{host % 256}",
                PrivateKey = NewKey()
            };
            Clients[client.APIKey] = client;
            return client;
        }
    }

    public string VPNConfig(Client client) => string.Join("\n",
        "[Interface]",
        $"PrivateKey = {client.PrivateKey}",
        $"Address = {client.IpAddress}/32",
        "DNS = 10.8.0.1",
        "",
        "[Peer]",
        $"PublicKey = {ServerPublicKey}",
        "AllowedIPs = 0.0.0.0/0",
        "Endpoint = vpn.plcnetwork.example:51820",
        "PersistentKeepalive = 25",
        "");
}

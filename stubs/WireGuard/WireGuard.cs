// Stand-in for WireGuardCli and WireGuardNT_PInvoke, the wrapper of the Windows WireGuardNT
// driver that PlcServer's VPN tunnel service calls. No driver is loaded and no packet is sent: the
// adapter reads the configuration text it is given and reports its interface address and peers,
// and the state it was brought to.
using System.Net;
using WireGuardNT_PInvoke.WireGuard;

namespace WireGuardCli
{
    public static class Program
    {
        /// <summary>
        /// Brings up an adapter from a wg-quick configuration text.
        /// </summary>
        public static WireGuardNT_PInvoke.Adapter Start(string configText, string adapterName, string tunnelType)
        {
            return new WireGuardNT_PInvoke.Adapter(adapterName, tunnelType, WireGuardNT_PInvoke.Config.Parse(configText));
        }
    }
}

namespace WireGuardNT_PInvoke
{
    public enum WireGuardAdapterState
    {
        Down,
        Up
    }

    /// <summary>
    /// A wg-quick configuration: the [Interface] section and its [Peer] sections.
    /// </summary>
    public class Config
    {
        public IPAddress InterfaceAddress { get; private set; }
        public int InterfacePrefixLength { get; private set; }
        public ushort ListenPort { get; private set; }
        public List<WGPeer> Peers { get; } = new();

        public static Config Parse(string text)
        {
            var config = new Config();
            string section = null;
            WGPeer peer = null;
            foreach (var raw in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                var line = raw.Trim();
                // Only whole-line comments are skipped here; wg-quick also cuts a '#' comment off
                // the end of a line, so in this parser a trailing comment stays part of the value.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("["))
                {
                    section = line.Trim('[', ']').ToLowerInvariant();
                    if (section == "peer") config.Peers.Add(peer = new WGPeer());
                    continue;
                }
                var parts = line.Split('=', 2);
                if (parts.Length != 2) throw new FormatException("Invalid configuration line: " + line);
                var key = parts[0].Trim().ToLowerInvariant();
                var value = parts[1].Trim();
                if (section == "interface" && key == "address")
                {
                    var address = value.Split(',')[0].Trim().Split('/');
                    config.InterfaceAddress = IPAddress.Parse(address[0]);
                    config.InterfacePrefixLength = address.Length > 1 ? int.Parse(address[1]) : 32;
                }
                else if (section == "interface" && key == "listenport")
                {
                    config.ListenPort = ushort.Parse(value);
                }
                else if (section == "peer" && key == "publickey")
                {
                    peer.PublicKey = value;
                }
                else if (section == "peer" && key == "endpoint")
                {
                    peer.Endpoint = value;
                }
                else if (section == "peer" && key == "allowedips")
                {
                    peer.AllowedIPs = value.Split(',').Select(i => i.Trim()).ToArray();
                }
            }
            if (config.InterfaceAddress == null) throw new FormatException("The configuration has no [Interface] Address.");
            return config;
        }
    }

    public class Adapter : IDisposable
    {
        private WireGuardAdapterState State = WireGuardAdapterState.Up;

        internal Adapter(string name, string tunnelType, Config config)
        {
            Name = name;
            TunnelType = tunnelType;
            Config = config;
        }

        public string Name { get; }
        public string TunnelType { get; }
        public Config Config { get; }

        public WGInterface GetConfiguration()
        {
            return new WGInterface { ListenPort = Config.ListenPort, Peers = Config.Peers.ToArray() };
        }

        public WireGuardAdapterState GetAdapterState()
        {
            return State;
        }

        public void SetStateDown()
        {
            State = WireGuardAdapterState.Down;
        }

        public void Dispose()
        {
            State = WireGuardAdapterState.Down;
        }
    }
}

namespace WireGuardNT_PInvoke.WireGuard
{
    public class WGInterface
    {
        public ushort ListenPort { get; set; }
        public WGPeer[] Peers { get; set; } = Array.Empty<WGPeer>();
    }

    public class WGPeer
    {
        public string PublicKey { get; set; }
        public string Endpoint { get; set; }
        public string[] AllowedIPs { get; set; } = Array.Empty<string>();
        /// <summary>
        /// Bytes received from and sent to the peer; nothing passes through this stand-in.
        /// </summary>
        public ulong RxBytes { get; set; }
        public ulong TxBytes { get; set; }
    }
}

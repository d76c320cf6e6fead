/*
 * Runs a WireGuard tunnel built from the VPN configuration stored in the API settings. At start,
 * and on Restart after the API key endpoint stores new settings, the stored text is rewritten by
 * SetAllowedIps and the adapter is brought up. A 15 second timer broadcasts the total received and
 * sent bytes over all peers, the adapter state and the interface address to SSE listeners. It
 * reports "not configured" while no adapter exists. Adapter is the state shared by start, stop,
 * restart and the status timer.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http.Features;
using PlcServer.Controllers;
using WireGuardCli;
using WireGuardNT_PInvoke;
using WireGuardNT_PInvoke.WireGuard;

namespace PlcServer
{
    public class WireGuardNetworkService : BackgroundService
    {
        private readonly ILogger<PlcSocketBackgroundService> _logger;

        const double IntervalInSeconds = 15;
        private System.Timers.Timer ProcessorTimer;
        private const string TunnelName = "DraririxNetwork";
        private const string TunnelNetwork = "10.8.0.0/16";
        /// <summary>
        /// Null when no configuration was available, starting failed, or Stop has run.
        /// </summary>
        private WireGuardNT_PInvoke.Adapter? Adapter;
        internal static WireGuardNetworkService? INSTANCE { get; private set; }
        public WireGuardNetworkService(ILogger<PlcSocketBackgroundService> logger)
        {
            WireGuardNetworkService.INSTANCE = this;
            _logger = logger;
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
                try
                {
                    await this.SendConnectionStatus();
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to send VPN connection status: " + ex.Message);
                    // Clears the busy flag after an exception, which otherwise leaves it set
                    // because SendConnectionStatus clears it only at its end.
                    this.IsSendingConnectionStatus = false;
                }
            };
            return r;
        }
        private API API => Website.INSTANCE.PlcServerAPI();
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The start result is not checked; when it fails, Adapter stays null and the timer
            // reports the tunnel as not configured.
            this._Start();
            this.ProcessorTimer = ProcessorTimerGetter();
            this.ProcessorTimer.Start();


            return Task.CompletedTask;
        }
        private AsyncResult _Start()
        {
            _logger.LogInformation("Starting WireGuardNetworkService...");
            var config = this.API.Settings.GetVPNConfig();
            // A missing or unreadable configuration is returned as the failure result without
            // touching the adapter.
            if (!config.IsSuccessful)
            {
                return config;
            }

            return _Start(SetAllowedIps(config.Data));
        }
        private AsyncResult _Start(string config)
        {
            try
            {
                // The tunnel name is passed for both name arguments.
                Adapter = WireGuardCli.Program.Start(config, TunnelName, TunnelName);
                _logger.LogInformation("WireGuardNetworkService started");
                return AsyncResult.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to start WireGuard adapter: " + ex.Message);
                return new AsyncResult("Failed to start WireGuard adapter: " + ex.Message);
            }
        }
        private void Stop()
        {
            // Each step is caught on its own, so Dispose still runs when taking the adapter down
            // throws.
            try { Adapter?.SetStateDown(); } catch { }
            try { Adapter?.Dispose(); } catch { }
            Adapter = null;
            _logger.LogInformation("WireGuardNetworkService stopped");
        }

        public Task<AsyncResult> Restart(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Restarting WireGuardNetworkService...");
            this.Stop();
            // Runs synchronously; the start result is wrapped so callers can await it and report a
            // failure.
            return Task.FromResult(this._Start());
        }
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // Stops the timer before the adapter is disposed, so no status tick reads an adapter
            // being torn down.
            ProcessorTimer?.Stop(); 
            _logger.LogInformation("WireGuardNetworkService stopped");
            this.Stop();
            return base.StopAsync(cancellationToken);
        }
        private async Task SendConnectionStatus()
        {
            if (this.IsSendingConnectionStatus)
            {
                return;
            }

            // Checked before the busy flag is set, so this early return leaves the flag clear.
            if (Adapter == null)
            {
                await MessagesController.SendToStream(new ResponseVPNStatus(0, 0, "Failed (not configured)", "-"));
                return;
            }

            this.IsSendingConnectionStatus = true;
            ulong rxTotal = 0, txTotal = 0;
            WGInterface cfg = Adapter.GetConfiguration();
            var ipAddress = Adapter.Config.InterfaceAddress.ToString();
            // Byte counts are summed over all peers; for example peers with 100 and 250 received
            // bytes report 350.
            foreach (var peer in cfg.Peers)
            {
                rxTotal += peer.RxBytes;
                txTotal += peer.TxBytes;
            }
            var state = Adapter.GetAdapterState();
            var r = new ResponseVPNStatus(rxTotal, txTotal, state == WireGuardAdapterState.Up ? "Up" : "Down", ipAddress);
            await MessagesController.SendToStream(r);
            this.IsSendingConnectionStatus = false;
        }
        private bool IsSendingConnectionStatus = false;

        /// <summary>
        /// Replaces any lines starting with AllowedIPs = with "AllowedIPs = 10.8.0.0/16"
        /// Some VPN clients automatically set AllowedIPs to something like "AllowedIPs = 0.0.0.0/0"
        /// which will cause traffic outside of the VPN to be routed through the VPN. For example,
        /// if the remote host is the server, it creates a circular loop and crashes.
        /// 
        /// We need to force this tunnel's Allowed IPs to the network so that it doesn't clash with
        /// other VPNs that are also routing to this host
        /// </summary>
        /// <param name="configText"></param>
        /// <returns></returns>
        private static string SetAllowedIps(string configText)
        {
            //Split in both windows and linux encodings
            var lines = configText.Replace("\r\n", "\n").Split('\n');
            // Matching trims each line and ignores case but needs the exact "key =" spacing, so a
            // line like "AllowedIPs=..." passes through unchanged.
            return lines.Aggregate(new System.Text.StringBuilder(), (a, i) =>
            {
                if (i.Trim().StartsWith("AllowedIPs =", StringComparison.OrdinalIgnoreCase))
                {
                    // AppendLine ends each line with the platform newline, so the output line
                    // endings may differ from the input.
                    a.AppendLine("AllowedIPs = " + TunnelNetwork);
                }
                else if (i.Trim().StartsWith("DNS =", StringComparison.OrdinalIgnoreCase))
                {
                    // Any DNS line is replaced by a fixed resolver.
                    a.AppendLine("DNS = 1.1.1.1");
                }
                else if (i.Trim().StartsWith("Endpoint =", StringComparison.OrdinalIgnoreCase))
                {
                    // Any Endpoint line is replaced by a fixed host and port.
                    a.AppendLine("Endpoint = vpn.plcnetwork.example:51820");
                }
                else if (i.Trim().StartsWith("Address =", StringComparison.OrdinalIgnoreCase))
                {
                    // A /32 address suffix is widened to /16, and a ListenPort line is added right
                    // after the Address line.
                    a.AppendLine(i.DoReplace("/32", "/16"));
                    a.AppendLine("ListenPort = 51820");
                }
                else
                {
                    a.AppendLine(i);
                }
                return a;
            }).ToString();
        }
    }
}

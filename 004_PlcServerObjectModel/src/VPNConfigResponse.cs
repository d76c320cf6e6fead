/*
 * Pairs a config text with an IP address, set either directly or through the constructor.
 */
namespace PlcServer.ObjectModel
{
    public class VPNConfigResponse
    {
        /// <summary>
        /// Leaves both properties null until they are set.
        /// </summary>
        public VPNConfigResponse()
        {

        }
        public VPNConfigResponse(string configText, string ipAddress)
        {
            this.Config = configText;
            this.IpAddress = ipAddress;
        }
        public string Config { get; set; }
        public string IpAddress { get; set; }

    }
}

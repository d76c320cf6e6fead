/*
 * Connects the plug-in to the website through request logging, startup authentication, a manager
 * button, the settings editor and a cron job. The cron job registers this machine as a client,
 * then uses the returned client key to fetch its VPN configuration, and stops at the first failed
 * call.
 */
using Selmelio.Core.APIs;
using Selmelio.Module.SolriVan.RealityEngine;
using Selmelio.Sitepages.CMS;
using PlcServer.Controllers;
using System;
using System.Threading.Tasks;

namespace PlcServer
{
	public class Hooks : WebsiteHooks
	{
		private API API => WEBSITE.PlcServerAPI();

		public Hooks(iWebsite website) : base(website)
		{
			// BaseRequest.Logger is static, so from here on every request type's log text goes to
			// the messages stream.
			BaseRequest.Logger = (string message) =>
			{
				MessagesController.SendToStream(message);
			};
		}

		[OnStartup]
		public void OnStartUp()
		{
			Authenticator.IsEnabled = true;
		}

		[Hook("cms-slider")]
		public void onCmsSlider(Selmelio.Module.SolriVan.Slider slider)
		{
			slider.DataManagement.Buttons.AddManagementButton("PLC Server Manager", Manager.View.Name, API.Module, "server");
		}

		[Hook("edit-settings")]
		public void onEditSettings(Selmelio.Module.SolriVan.Editor editor)
		{
			API.Settings.AddTo(editor);
		}

		[CronJob("configure-wireguard-tunnel")]
		public async Task ConfigureWireguardTunnel(CronJob cronJob)
		{
			Console.WriteLine("Machine Id: " + APIExtensions.GetMachineGuid());

			Console.WriteLine("Machine Name: " + Environment.MachineName);

			var creatingClient = new CreateClientRequest(this.API);

			// Each run posts a new create-client request; the response's boolean test signals
			// failure, and ErrorMessage explains it.
			var response = await creatingClient.ExecuteAsync();

			if (!response)
			{
				Console.WriteLine("error creating draririx client because " + response.ErrorMessage);
				return;
			}

			Console.WriteLine("ClientId: " + response.Data.data.Id);

			Console.WriteLine("Client API Key: " + response.Data.data.APIKey);

			// The client key just returned is passed in directly rather than read from Settings.
			var gettingVPN = new GetVPNConfigRequest(this.API, response.Data.data.APIKey);

			var vpn = await gettingVPN.ExecuteAsync();

			if (!vpn)
			{
				Console.WriteLine("error setting vpn configuration because " + vpn.ErrorMessage);
				return;
			}

			Console.WriteLine("Client VPN Config: " + vpn.Data.data.Config);

			Console.WriteLine("Client VPN IP: " + vpn.Data.data.IpAddress);
		}
	}
}

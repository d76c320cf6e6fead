/*
 * Stores the plug-in's settings in one datastore item, where each property reads or writes one
 * field. AddTo shows the same fields on a PLC Server tab of the settings editor, with the VPN
 * config and address read-only there.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace PlcServer
{
	public class Settings : OfItem
	{
		public const string TableName = "plcserversettings";

		private API API { get; }

		public Settings(API api, DatastoreItem item) : base(item)
		{
			API = api;
		}

		public string AccountApiKey
		{
			get => base.Data.Get("apikey");
			set => base.Data.Update("apikey", value);
		}

		public string ClientApiKey
		{
			get => base.Data.Get("clientapikey");
			set => base.Data.Update("clientapikey", value);
		}

		public string ClientId
		{
			get => base.Data.Get("clientid");
			set => base.Data.Update("clientid", value);
		}

		public string VPNConfig
		{
			get => Data.Get("vpnconfig");
			set => Data.Update("vpnconfig", value);
		}

		public string VPNIpAddress
		{
			get => Data.Get("vpnipaddress");

			set => Data.Update("vpnipaddress", value);
		}

		public void AddTo(Editor editor)
		{
			var draririxTab = editor.Tabs.GetOrCreate("PLC Server");

			// Field keys must match the property keys above, since both work on the same item,
			// identified by Id.
			draririxTab.AddFields(TableName, Id,
				new TextField("apikey", "Draririx Account API Key"),
				new TextField("clientapikey", "Client API Key"),
				new TextField("clientid", "Client Id"),
				new TextAreaField("vpnconfig", "VPN Config") { IsDisabled = true },
				new TextField("vpnipaddress", "VPN Ip Address") { IsDisabled = true }
			);
		}

		/// <summary>
		/// An empty VPNConfig gives a failed result with guidance text; otherwise the stored config
		/// is returned as the successful value.
		/// </summary>
		internal AsyncResult<string> GetVPNConfig()
		{
			if (VPNConfig.IsEmpty())
			{
				return new AsyncResult<string>("VPN configuration has not been configured. Please set your API key.");
			}

			return new AsyncResult<string>(string.Empty).AsSuccessful(VPNConfig);
		}
	}
}

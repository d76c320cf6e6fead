/*
 * Represents one stored API key: its access-mode fields, its sid token, and lazily built child
 * lists of allowed capabilities, IP addresses and log rows. A request is authorized by checking
 * the IP list first and then, if the endpoint names a capability, the key's capability list. The
 * nested Model carries form input into APIKeys.Create and, after creation or update, passes any
 * listed capability types to the key's allowed set.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using Selmelio.Module.Do;


namespace Selmelio.Module.APIServer
{
	public class APIKey : OfItem
	{
		internal const string Spid = "solrivan-apikeys";

		public APIKey(DatastoreItem datastoreItem) : base(datastoreItem)
		{
			_Capabilities = this.GetLazy(() => new APIKeyCapabilities(this));
			_IpAddresses = this.GetLazy(() => new APIKeyIpAddresses(this));
			_Logs = this.GetLazy(() => new APIKeyLogs(this));
		}

		/// <summary>
		/// Stored as the enum's int value under the same key that the editor's EnumField edits.
		/// </summary>
		public AccessModes CapabilitiesAccessMode
		{
			get => (AccessModes)Data.Get<int>("capabilitiesaccessmode");
			set => Data.Update("capabilitiesaccessmode", (int)value);
		}

		private Lazy<APIKeyCapabilities> _Capabilities { get; }
		public APIKeyCapabilities Capabilities => _Capabilities.Value;

		/// <summary>
		/// Read by APIKeyIpAddresses.IsAuthorized to decide whether the listed addresses are
		/// allowed or blocked.
		/// </summary>
		internal AccessModes IpAddressAccessMode
		{
			get => (AccessModes)Data.Get<int>("ipaddressaccessmode");
			private set => Data.Update("ipaddressaccessmode", (int)value);
		}

		private Lazy<APIKeyIpAddresses> _IpAddresses { get; }
		public APIKeyIpAddresses IpAddresses => _IpAddresses.Value;

		private Lazy<APIKeyLogs> _Logs { get; }
		public APIKeyLogs Logs => _Logs.Value;


		/// <summary>
		/// Falls back to SidGetter, which generates a token with length argument 64, saves it to
		/// the item and returns it, so a key gets its sid on first read.
		/// </summary>
		public string Sid => Data.Get("sid").OrDefault(SidGetter);
		private string SidGetter()
		{
			var result = WEBSITE.APIServerAPI().APIKeys.GenerateNewToken("sid", 64);
			DatastoreItem.Update("sid", result);
			return result;
		}
		/// <summary>
		/// Overwrites the stored sid with a newly generated token; unlike Sid, it does not return
		/// the value.
		/// </summary>
		internal void ResetToken()
		{
			var result = WEBSITE.APIServerAPI().APIKeys.GenerateNewToken("sid", 64);
			DatastoreItem.Update("sid", result);
		}

		/// <summary>
		/// Adds a Manager tab holding the key manager, plus property fields whose names match the
		/// data keys read above.
		/// </summary>
		internal void AddTo(Editor editor)
		{
			editor.Tabs.GetOrCreate("Manager").AddFields(Spid, Id,
				new ManagementField("APIKeyManager")
			);
			editor.Tabs.Properties.AddFields(Spid, Id,
				new TextField("name", "Name").SetColumns(2),
				new EnumField("capabilitiesaccessmode", "Capabilities List Mode", typeof(AccessModes)),
				new EnumField("ipaddressaccessmode", "IP Address List Mode", typeof(AccessModes))
			);
		}

		/// <summary>
		/// The IP check runs first and its message is the one returned. A null Capability on the
		/// endpoint lets any key that passes the IP check call it. A capability type missing from
		/// the discovered registry is reported as a server error, not as a denial.
		/// </summary>
		internal bool IsAuthorized(APIRequest req, APIRequestAttribute data, out string errorMessage)
		{
			if (!IpAddresses.IsAuthorized(req.IpAddress, out errorMessage)) { return false; }
			if (data.Capability == null) { return true; }

			if (!WEBSITE.APIServerAPI().Capabilities.Get(data.Capability, out var capability))
			{
				errorMessage = $@"Server error: The capability {data.Capability.FullName} was not found";
				return false;
			}
			return Capabilities.IsAuthorized(capability, out errorMessage); ;
		}

		public class Model : OfItemData<APIKey>
		{
			[JsonProperty("name")]
			public string Name { get; set; }

			[JsonProperty("capabilitiesaccessmode")]
			public AccessModes? CapabilitiesAccessMode { get; set; }

			[JsonProperty("ipaddressaccessmode")]
			public AccessModes? IpAddressAccessMode { get; set; }

			[JsonIgnore]
			public List<Type> Capabilities { get; set; }

			internal static bool ReceiveInput(SolriVanRequest req,
				out APIKey newKey, out string errorMessage)
			{
				// Builds the model from the posted form fields and creates the key directly; this
				// path always returns true with no error message.
				var model = new Model
				{
					Name = req.Request.P("name"),
					CapabilitiesAccessMode = (AccessModes)req.Request.PInt("capabilitiesaccessmode"),
					IpAddressAccessMode = (AccessModes)req.Request.PInt("ipaddressaccessmode")
				};
				newKey = req.WEBSITE.APIServerAPI().APIKeys.Create(model);
				errorMessage = null;
				return true;
			}

			internal static Input GetCreateInput()
			{
				var result = new Input
				{
					Title = "Create an API Key",
					Type = Input.Types.Create
				};
				result.AddField("Name", InputFieldTypes.Text, "name").SetColumnsTo(2);
				result.AddField<AccessModes>("Capabilities Access Mode", "capabilitiesaccessmode",
					AccessModes.Whitelist);
				result.AddField<AccessModes>("IP Address Access Mode", "ipaddressaccessmode",
					AccessModes.Whitelist);
				return result;
			}

			public override void OnCreate(APIKey item)
			{
				// Capabilities is ignored by JSON, so only code that sets it on the model passes
				// types to Allow; a null list skips the call.
				if (Capabilities != null)
				{ item.Capabilities.Allow(Capabilities); }
			}

			public override void OnUpdate(APIKey item)
			{
				if (Capabilities != null)
				{ item.Capabilities.Allow(Capabilities); }
			}

		}



	}
}

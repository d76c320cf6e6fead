/*
 * Holds one website's API server services and builds each one lazily on first access, so creating
 * the API does no datastore work; the key, capability and log collections receive this API and
 * reach the website through it.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

using System;

namespace Selmelio.Module.APIServer
{
	public class API
	{
		public const string Module = "apiserver";

		public Sitepages.CMS.iWebsite WEBSITE { get; }

		public API(Sitepages.CMS.iWebsite website)
		{
			WEBSITE = website;
			_APIKeys = this.GetLazy(() => new APIKeys(this));
			_Capabilities = this.GetLazy(() => new Capabilities(this));
			_Logs = this.GetLazy(() => new Logs(this));
			_Settings = this.GetLazy(SettingsGetter);
		}

		private Lazy<APIKeys> _APIKeys { get; }
		public APIKeys APIKeys => _APIKeys.Value;

		private Lazy<Capabilities> _Capabilities { get; }
		internal Capabilities Capabilities => _Capabilities.Value;

		private Lazy<Logs> _Logs { get; }
		internal Logs Logs => _Logs.Value;

		private Lazy<Settings> _Settings { get; }
		public Settings Settings => _Settings.Value;


		private Settings SettingsGetter()
		{
			// Settings wrap the item that FirstOrCreate returns from the settings datastore.
			return new Settings(this, WEBSITE.Datastores.GetOrCreate(Settings.Spid).Items.FirstOrCreate());
		}
	}
}

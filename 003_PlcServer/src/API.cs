/*
 * Holds the plug-in's shared services for one website. The constructor stores itself as the static
 * INSTANCE and sets up Messages, Presses and Settings as lazy values, so each is built on first
 * access. Settings wraps the first item of the plcserversettings datastore, which is created when
 * none exists.
 */
using Selmelio.Sitepages.CMS;
using System;

namespace PlcServer
{
	public class API
	{
		public const string Module = "plcserver";

		public iWebsite WEBSITE { get; }

		public static API INSTANCE { get; private set; }

		public API(iWebsite website)
		{
			INSTANCE = this;

			WEBSITE = website;

			this._Messages = ApplicationExtensions.GetLazy(() => new Messages(this));

			this._Settings = ApplicationExtensions.GetLazy(SettingsGetter);

			this._Presses = ApplicationExtensions.GetLazy(() => new Presses(this));
		}

		private Lazy<Messages> _Messages { get; }

		public Messages Messages => this._Messages.Value;

		private Lazy<Presses> _Presses { get; }

		public Presses Presses => this._Presses.Value;

		private Lazy<Settings> _Settings { get; }

		public Settings Settings => this._Settings.Value;
		private Settings SettingsGetter() => new Settings(this, this.WEBSITE.Datastores.GetOrCreate(Settings.TableName).Items.FirstOrCreate());
	}
}

/*
 * Wraps the API server's settings datastore item and keeps the owning API.
 */
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;


namespace Selmelio.Module.APIServer
{
	public class Settings : OfItem
	{
		public const string Spid = "apiserver-settings";

		private API API { get; }

		public Settings(API api, DatastoreItem item) : base(item)
		{
			API = api;
		}
	}
}

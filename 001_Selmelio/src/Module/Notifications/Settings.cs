/*
 * Wraps the settings datastore item that the API loads and keeps a reference to that API.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Notifications
{
    
    public class Settings : OfItem
    {
        public const string Spid = "notification-settings";
        private API API { get; }

        public Settings(API api, DatastoreItem item) : base(item) => API = api;
    }
}

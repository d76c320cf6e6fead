/*
 * Wraps the tinymce-settings datastore item and keeps a reference to the owning API; it adds no
 * settings fields beyond OfItem.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.TinyMce
{
    public class Settings : OfItem
    {
        public new const string Spid = "tinymce-settings";

        private API API { get; }

        public Settings(API api, DatastoreItem item) : base(item)
        {
            this.API = api;
        }

    }
}

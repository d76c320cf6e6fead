/*
 * Entry object for the TinyMCE module, holding the website it was built for.
 * DatastoreFieldConfiguration builds a new editor Configuration with the ArgyleFox actions
 * applied. Settings are loaded on first use from the first item of the tinymce-settings datastore,
 * through FirstOrCreate.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.TinyMce
{
    public class API
    {
        public iWebsite WEBSITE { get; }

        public API(iWebsite website)
        {
            WEBSITE = website;
            _Settings = ApplicationExtensions.GetLazy<Settings>(SettingsGetter);
        }

        /// <summary>
        /// Each read builds a new Configuration, so a caller changing one instance does not affect
        /// others.
        /// </summary>
        public Configuration DatastoreFieldConfiguration { get { return DatastoreFieldConfigurationGetter(); } }
        private Configuration DatastoreFieldConfigurationGetter()
        {
            Configuration result = new Configuration();
            result.ConfigureForArgyleFox();
            return result;
        }

        #region Settings

        private System.Lazy<Settings> _Settings { get; }
        public Settings Settings { get { return _Settings.Value; } }
        /// <summary>
        /// Runs on the first read of Settings only; later reads return the same instance.
        /// </summary>
        private Settings SettingsGetter()
        {
            return new Settings(this, WEBSITE.Datastores.GetOrCreate(Settings.Spid).Items.FirstOrCreate());
        }

        #endregion

        public void Invalidate()
        {
        }
    }
}

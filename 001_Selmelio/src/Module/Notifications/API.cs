/*
 * Gives the Notifications module one entry point: an API object that holds the website, the
 * notification collection and the settings record, with the collection and settings each built
 * lazily on first access. The NotificationsAPI extension hands out one shared API per process and
 * creates it under a lock with a double check, so concurrent first callers get the same instance.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.Notifications
{
    public class API
    {
        public const string Module = "Notifications";
        public iWebsite Application { get; }

        public API(iWebsite application)
        {
            Application = application;

            _Notifications = ApplicationExtensions.GetLazy(() => new Notifications(this));
            _Settings = ApplicationExtensions.GetLazy<Settings>(SettingsGetter);
        }

        private Lazy<Notifications> _Notifications { get; }
        public Notifications Notifications => _Notifications.Value;

        private Lazy<Settings> _Settings { get; }
        public Settings Settings => _Settings.Value;

        private Settings SettingsGetter() => new Settings(this, Application.Datastores.GetOrCreate("notification-settings").Items.FirstOrCreate());
    }

    public static class APIExtensions
    {
        private static API API = null;
        private static object APIInitializationLocker = new object();

        public static API NotificationsAPI(this iWebsite application)
        {
            // After the first call, the stored instance is returned whatever application is
            // passed.
            if(API != null)
                return API;
            lock(APIInitializationLocker)
            {
                if(API != null)
                    return API;

                return API = new API(application);
            }
        }
    }
}

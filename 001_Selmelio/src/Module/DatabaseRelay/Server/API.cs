using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.DatabaseRelay.Server
{
    /// <summary>
    /// The relay server side of a website: the databases it offers to relay clients.
    /// </summary>
    public class API
    {
        public const string Module = "DatabaseRelay";

        public iWebsite WEBSITE { get; }

        public API(iWebsite website)
        {
            WEBSITE = website;
            // The datastore is touched on the first access to Databases, not here.
            _Databases = ApplicationExtensions.GetLazy<Databases>(() => new Databases(this));
        }

        private Lazy<Databases> _Databases { get; }
        public Databases Databases => _Databases.Value;
    } // API

    public static class APIExtensions
    {
        private static API API = null;
        private static readonly object APIInitializationLocker = new object();

        /// <summary>
        /// One instance, bound to the website of the first call.
        /// </summary>
        public static API DatabaseRelayServerAPI(this iWebsite website)
        {
            if (API != null)
            {
                return API;
            }

            lock (APIInitializationLocker)
            {
                // Checked again inside the lock so two threads cannot both create the instance.
                if (API != null)
                {
                    return API;
                }

                return API = new API(website);
            }
        }
    } // APIExtensions
}

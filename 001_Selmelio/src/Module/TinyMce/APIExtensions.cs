/*
 * Gives one shared TinyMCE API through double-checked locking. The instance keeps the website from
 * the first call, and later calls ignore their argument.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.TinyMce
{
    public static class APIExtensions
    {
        private static API API = null;
        private static object APIInitializationLocker = new object();
        public static API TinyMceAPI(this iWebsite website)
        {
            // The first check skips the lock once the API exists; the second stops two threads
            // that both saw null from each building one.
            if (API != null) return API;
            lock (APIInitializationLocker)
            {
                if (API != null) return API;
                return API = new API(website);
            }
        }
    }
}

/*
 * Gives any website one shared Emails API, built from the website passed on the first call and
 * returned to every later caller; the locked second check keeps two concurrent first calls from
 * building two instances.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

public static class APIExtensions {
    private static API API = null;
    private static object APIInitializationLocker = new object();
	public static API EmailsAPI(this iWebsite website) {
        if (API != null) {
            return API;
        }
        lock (APIInitializationLocker) {
            if (API != null) {
                return API;
            }
            return API = new API(website);
        }
    }
}

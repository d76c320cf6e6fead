/*
 * Gives extension-method access to a single shared search API, and renders a page into the
 * configured result-tile template.
 */
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using System.Web;
using Selmelio.Core;

namespace Selmelio.Module.Search
{
    public static class APIExtensions
    {
        private static API API = null;
        private static object APIInitializationLocker = new object();
        public static API SearchAPI(this iWebsite website)
        {
            // Double-checked locking: the first website passed builds the one static instance, and
            // later calls return it whatever website they pass.
            if (API != null) { return API; }
            lock (APIInitializationLocker) { if (API != null) { return API; } return API = new API(website); };
        }

        public static string ToResultTile(this Page page)
        {
            return Settings.ResultTile.ReplacePlaceholder("name", page.Name).ReplacePlaceholder("url", page.Slug).ReplacePlaceholder("id", page.Id.ToString());
        }
    }
}

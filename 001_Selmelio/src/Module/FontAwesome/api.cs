namespace Selmelio.Module.FontAwesome
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Selmelio.Sitepages.CMS;

    public class API
    {
        public const string Module = "FontAwesome";

        /// <summary>
        /// Site path of the installation folder.
        /// </summary>
        public const string InstallationPath = "/files/public-files/fonts/font-awesome/4.7";
        /// <summary>
        /// Local file system path of the installation folder.
        /// </summary>
        private string LocalPath { get; }

        public static class Hooks
        {
            /// <summary>
            /// Whether or not this module should install the required resources.
            /// </summary>
            public static bool IsEnabled { get; set; } = true;
        }


        /// <summary>
        /// Resources to install for the fonts themselves.
        /// Key is the resource path, value is the local file name after copying.
        /// </summary>
        private static readonly Dictionary<string, string> ResourcesToInstall = new Dictionary<string, string>
        {
            { "/functions/modules/fontawesome/fonts/fontawesome.otf", "FontAwesome.otf"},
            { "/functions/modules/fontawesome/fonts/fontawesome-webfont.eot", "fontawesome-webfont.eot"},
            { "/functions/modules/fontawesome/fonts/fontawesome-webfont.svg", "fontawesome-webfont.svg"},
            { "/functions/modules/fontawesome/fonts/fontawesome-webfont.ttf", "fontawesome-webfont.ttf"},
            { "/functions/modules/fontawesome/fonts/fontawesome-webfont.woff", "fontawesome-webfont.woff"},
            { "/functions/modules/fontawesome/fonts/fontawesome-webfont.woff2", "fontawesome-webfont.woff2"}
        };

        public API(iWebsite website)
        {
            WEBSITE = website;
            // Resolved once, so InstallationPath and LocalPath point at the same folder for the
            // object's life.
            LocalPath = WEBSITE.FILESYSTEM.castLocalFile(InstallationPath);
            // The icon catalogue is parsed from icons.json on first access to Icons, not at
            // construction.
            _Icons = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, string>>(IconsGetter);
        }

        /// <summary>
        /// Reference to attached website.
        /// </summary>
        public iWebsite WEBSITE { get; }

        private Lazy<ConcurrentDictionary<string, string>> _Icons { get; }

        public ConcurrentDictionary<string, string> Icons { get => _Icons.Value; }

        /// <summary>
        /// The JSON must be a flat object of string to string; other shapes fail to deserialize
        /// when Icons is first read.
        /// </summary>
        private ConcurrentDictionary<string, string> IconsGetter() { return JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(WEBSITE.RESOURCES.Text("/functions/modules/fontawesome/icons.json")); }


        /// <summary>
        /// Copies the font resources to the installation folder if they are missing.
        /// </summary>
        public void InstallIfNecessary()
        {
            // Skips copying when the folder already has enough files; otherwise all six are
            // written again.
            if (IsInstalled()) return;
            foreach (var resource in ResourcesToInstall)
            {
                // The target file names come from the dictionary values, so FontAwesome.otf keeps
                // its capital letters.
                var localLocation = Path.Combine(LocalPath, resource.Value);
                WEBSITE.FILESYSTEM.writeFileBinary(localLocation, WEBSITE.RESOURCES.Binary(resource.Key));
            }
            ConsoleLogger.Important(WEBSITE, GetType(), "FontAwesome resources are now installed.");
        }

        /// <summary>
        /// Check if this resource is installed.
        /// </summary>
        private bool IsInstalled()
        {
            var folder = new DirectoryInfo(LocalPath);
            if (!folder.Exists) return false;
            // A count, not a name match: any six files, even unrelated ones, make this report
            // installed.
            if (folder.EnumerateFiles().Count() < ResourcesToInstall.Count) return false;
            return true;
        }

        public string[] CssResources()
        {
            // With the hooks disabled no stylesheet is offered and nothing is installed.
            if (!API.Hooks.IsEnabled) return new string[0];
            // Installs the fonts before returning the stylesheet that refers to them.
            InstallIfNecessary();
            return new[] { "/functions/modules/fontawesome/css/font-awesome.css" };
        }
    }

    public static class APIExtensions
    {
        static API API = null;
        static object APIInitializationLocker = new object();

        /// <summary>
        /// Double-checked locking keeps a single shared API. The first website to call creates it,
        /// and later calls get that same instance whatever website they pass.
        /// </summary>
        public static API FontAwesomeAPI(this iWebsite website)
        {
            if (API != null) return API;
            lock (APIInitializationLocker)
            {
                if (API != null) return API;
                return API = new API(website);
            }
        }
    }
}

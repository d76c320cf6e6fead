using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.Images
{
    /// <summary>
    /// The images of a website: reading, resizing and thumbnails of the image files it stores.
    /// </summary>
    public class API
    {
        public const string Module = "Images";

        public iWebsite WEBSITE { get; }

        public API(iWebsite website)
        {
            WEBSITE = website;
            _Images = ApplicationExtensions.GetLazy<Images>(() => new Images(this));
        }

        private Lazy<Images> _Images { get; }
        public Images Images => _Images.Value;
    } // API

    public static class APIExtensions
    {
        private static API API = null;
        private static readonly object APIInitializationLocker = new object();

        /// <summary>
        /// One instance, bound to the website of the first call.
        /// </summary>
        public static API ImagesAPI(this iWebsite website)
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

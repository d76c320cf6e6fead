/*
 * Resolves a path to content by checking the website's file system first, then falling back to the
 * resource controllers, which are created on first use. String and Text also consult a static
 * override between those two steps, and a null from the override falls through to the controllers.
 * Binary and Exists do not use the override.
 */
namespace Selmelio.Sitepages.CMS
{
    using Selmelio.Core;
    using System;
    using System.Text;

    public class WebsiteResources
    {
        public iWebsite WEBSITE { get; }

        public WebsiteResources(iWebsite website)
        {
            WEBSITE = website;
            _Controllers = ApplicationExtensions.GetLazy<ResourceControllers>(() => new ResourceControllers(WEBSITE));
        }

        private Lazy<ResourceControllers> _Controllers { get; }

        public ResourceControllers Controllers { get { return _Controllers.Value; } }

        /// <summary>
        /// True when either the file system or a resource controller has the path; the override is
        /// not asked.
        /// </summary>
        public bool Exists(string path)
        {
            if(WEBSITE.FILESYSTEM.fileExists(path))
            {
                return true;
            }
            return ResourceExists(path);
        }

        public bool ResourceExists(string path)
        {
            return Controllers.Exists(path);
        }

        /// <summary>
        /// Static, so one override serves every website; returning null defers to the controllers.
        /// </summary>
        public static Func<string, StringBuilder> StringGetterOverride { get; set; }

        public StringBuilder String(string path)
        {
            if (WEBSITE.FILESYSTEM.fileExists(path))
            {
                return WEBSITE.FILESYSTEM.ReadFile(path);
            }
            if (StringGetterOverride != null)
            {
                var result = StringGetterOverride(path);
                if(result != null)
                {
                    return result;
                }
            }
            return Controllers.String(path);
        }

        /// <summary>
        /// Returns the text from the first source that has the path; the override's StringBuilder
        /// is converted with ToString.
        /// </summary>
        public string Text(string path)
        {
            if (WEBSITE.FILESYSTEM.fileExists(path))
            {
                return WEBSITE.FILESYSTEM.readfile(path);
            }
            if (StringGetterOverride != null)
            {
                var result = StringGetterOverride(path);
                if (result != null)
                {
                    return result.ToString();
                }
            }
            return Controllers.Text(path);
        }

        public byte[] Binary(string path)
        {
            if (WEBSITE.FILESYSTEM.fileExists(path))
            {
                return WEBSITE.FILESYSTEM.ReadBinary(path);
            }
            return Controllers.Binary(path);
        }
    }
}

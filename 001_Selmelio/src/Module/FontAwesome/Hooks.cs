/*
 * On site startup, copies four Font Awesome webfont files (svg, ttf, woff, woff2) from embedded
 * resources into the site file system. It skips this when the shared API.Hooks.IsEnabled switch is
 * off or when all four files already exist.
 */
namespace Selmelio.Module.FontAwesome
{
    using System.Linq;
    using Selmelio.Sitepages.CMS;

    public class Hooks : WebsiteHooks
    {
        const string Path = "/net/js/jquery/fonts/font-awesome/4.7/fontawesome-webfont";

        public Hooks(iWebsite website) : base(website) { }

        static readonly string[] Extensions = new string[] { ".svg", ".ttf", ".woff", ".woff2" };

        [OnStartup]
        public void InstallIfNecessary()
        { 
            // The switch is checked first, so a disabled module never touches the file system.
            if(API.Hooks.IsEnabled && !IsInstalled())
            {
                Install();
            }
        }

        /// <summary>
        /// True only when a file exists for every extension; one missing file makes it false, and
        /// Install then rewrites all four.
        /// </summary>
        private bool IsInstalled() { return !Extensions.Any(i => { return !WEBSITE.FILESYSTEM.fileExists(Path + i); }); }

        private void Install()
        {
            WEBSITE.FILESYSTEM.writeFileBinary(Path + ".svg", WEBSITE.RESOURCES.Binary("/functions/modules/fontawesome/fonts/fontawesome-webfont.svg"));
            WEBSITE.FILESYSTEM.writeFileBinary(Path + ".ttf", WEBSITE.RESOURCES.Binary("/functions/modules/fontawesome/fonts/fontawesome-webfont.ttf"));
            WEBSITE.FILESYSTEM.writeFileBinary(Path + ".woff", WEBSITE.RESOURCES.Binary("/functions/modules/fontawesome/fonts/fontawesome-webfont.woff"));
            WEBSITE.FILESYSTEM.writeFileBinary(Path + ".woff2", WEBSITE.RESOURCES.Binary("/functions/modules/fontawesome/fonts/fontawesome-webfont.woff2"));
            Logger.Important("Installed FontAwesome 4 binaries.");
        }
    }
}

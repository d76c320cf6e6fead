using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.FontAwesome {

    public class Plugin : Sitepages.CMS.Plugin {

        public Plugin(iWebsite website) : base(website) {}

        /// <summary>
        /// Copies every bundled font file into the public fonts folder, keeping files that already
        /// exist. Because existing files are never overwritten, running this again is harmless, but
        /// a file already there is not refreshed.
        /// </summary>
        public override void OnFirstRun() {

            // Push files for public use

            foreach(string URL in WEBSITE.RESOURCES.Controllers.Find("/functions/modules/fontawesome/fonts/")) {
                string filename = WEBSITE.FILESYSTEM.getURLFilename(URL);
                // The destination uses only the source file's name, so two resources with the same
                // filename map to one target. The first one copied wins, and later ones are
                // skipped by the exists check.
                string destination = "/files/public-files/fonts/" + filename;
                if (!WEBSITE.FILESYSTEM.fileExists(destination)) {
                    WEBSITE.FILESYSTEM.writeFileBinary(destination, WEBSITE.RESOURCES.Binary(URL));
                }
            }

        }
    }

}

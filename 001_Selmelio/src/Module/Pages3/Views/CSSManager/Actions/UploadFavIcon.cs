/*
 * Single-file upload action that replaces the site favicon. OnUpload receives the uploaded file's
 * url, copies it to /favicon.ico and confirms with a toast showing the new icon.
 */
namespace Selmelio.Module.Pages3.Views.CSSManager.Actions
{
    using Selmelio.Module.SolriVan;
    using Selmelio.Module.SolriVan.Actions;
    using Selmelio.Sitepages.CMS.Views.ModelViews;

    public class UploadFavIcon : Upload
    {
        public const string ACTION = "upload-favicon";
        public const string LABEL = "Upload Favicon";

        private API API => WEBSITE.PagesAPI();

        public UploadFavIcon(PluginView view) : base(view, "upload-favicon", "Upload Favicon")
        {
            IsButton = true;
            RefreshAfter = false;
            IsMultiple = false;
        }

        public override bool OnUpload(InstanceRequest<ArgyleFoxRequest> req, string url)
        {
            // Only the url's ending is checked, and the comparison is case-sensitive, so a name
            // ending in .ICO is rejected.
            if (!url.EndsWith(".ico"))
            {
                req.SetErrorMessage("Invalid file uploaded. It must be an .ico file.");
                return false;
            }

            WEBSITE.FILESYSTEM.copyFile(url, "/favicon.ico");
            req.Request.AddToastResponse("Your new favicon has been installed.").AddImage("/favicon.ico");
            return true;
        }
    }
}

/*
 * Imports redirects from one uploaded file by extending the Upload action. OnInput adds a warning
 * and a column layout to the upload form before the base form handling runs. OnUpload hands the
 * uploaded file's url and the pages API to a RedirectsImporter and turns its error text into the
 * request's error message.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.Actions;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class ImportRedirects : Upload
    {
        public const string ACTION = "import-redirects";
        public const string LABEL = "Import Redirects";

        private API API
        {
            get
            {
                return WEBSITE.PagesAPI();
            }
        }

        /// <summary>
        /// The base constructor receives literal strings equal to ACTION and LABEL.
        /// </summary>
        public ImportRedirects(PluginView view)
            : base(view, "import-redirects", "Import Redirects")
        {
            IsButton = true;
            RefreshAfter = true;
            IsMultiple = false;
        }

        public override bool OnUpload(InstanceRequest<ArgyleFoxRequest> req, string url)
        {
            // A new importer is built for each upload, holding the pages API and the url of the
            // uploaded file.
            RedirectsImporter importer = new RedirectsImporter(API, url);

            string error;

            if (!importer.Import(out error))
            {
                req.SetErrorMessage(error);

                return false;
            }

            return true;
        }

        public override Input OnInput(InstanceRequest<ArgyleFoxRequest> req, Input input)
        {
            input.Width = 1000;
            // The body shows the pipe-separated column order the file is expected to follow.
            input.Body = "<h1>WARNING:</h1>" +
                "<p>This function has the potential to cause your instance to crash and fail to boot up if there are " +
                "any invalid or unexpected characters entered.</p>" +
                "<p>LABEL | OLDURL | NEWURL</p>";

            return base.OnInput(req, input);
        }
    }
}

/*
 * Admin action that opens the CSS file create form. On submit, it validates the request into a
 * CSSFile model and stores it through the pages API.
 */
namespace Selmelio.Module.Pages3.Views.CSSManager.Actions
{
    using System;
    using Selmelio.Sitepages.CMS.Views.ModelViews;
    using Selmelio.Module.SolriVan;
    using Selmelio.Module.Do;

    public class UploadCSSFile : PluginViewAction
    {
        public const string ACTION = "UploadCSSFile";
        public const string LABEL = "Upload a CSS File";

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        public UploadCSSFile(PluginView view) : base(view)
        {
            ContainsInput = true;
            IsButton = true;
            Icon = "upload";
        }

        public override string Name => ACTION;
        public override string Label => LABEL;
        public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
        {
            CSSFile.Model model;
            string message;
            // A failed ReceiveInput leaves nothing stored and returns its message to the user as
            // the error.
            if (!CSSFile.Model.ReceiveInput(req.Request, out model, out message))
            {
                req.SetErrorMessage(message);
                return false;
            }
            API.CSSFiles.Create(model);
            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            // The form is built by the same model type that parses it back in ReceiveInput.
            return CSSFile.Model.GetCreateInput();
        }
    }
}

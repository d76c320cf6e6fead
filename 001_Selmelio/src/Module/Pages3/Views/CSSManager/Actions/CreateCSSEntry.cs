/*
 * Admin toolbar button action for adding a custom CSS entry. It shows the create form from the
 * model and, on submit, validates the request into a model before storing it through the pages
 * API.
 */
namespace Selmelio.Module.Pages3.Views.CSSManager.Actions
{
    using System;
    using Selmelio.Sitepages.CMS.Views.ModelViews;
    using Selmelio.Module.SolriVan;
    using Selmelio.Module.Do;

    public class CreateCSSEntry : PluginViewAction
    {
        public const string ACTION = "create-css";
        public const string LABEL = "Add a CSS Entry";

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        public CreateCSSEntry(PluginView view) : base(view)
        {
            ContainsInput = true;
            IsButton = true;
            Icon = "plus-circle";
        }

        public override string Name => ACTION;
        public override string Label => LABEL;
        public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
        {
            CustomCss.Model model;
            string message;
            // ReceiveInput both validates and builds the model; on failure its message is shown to
            // the user and nothing is created.
            if (!CustomCss.Model.ReceiveInput(req.Request, out model, out message))
            {
                req.SetErrorMessage(message);
                return false;
            }
            // Reached only with a model that passed validation.
            API.CustomCssEntries.Create(model);
            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            return CustomCss.Model.GetCreateInput();
        }
    }
}

/*
 * Admin action that adds a font style row. A modal collects a selector, an optional font size and
 * optional CSS, and the submit handler writes them as a field dictionary through the pages API;
 * the view then refreshes.
 */
namespace Selmelio.Module.Pages3.Views.CSSManager.Actions
{
    using System;
    using Selmelio.Core;
    using Selmelio.Sitepages.CMS.Views.ModelViews;
    using Selmelio.Module.SolriVan;
    using Selmelio.Module.Do;

    public class CreateFontStyle : PluginViewAction
    {
        public const string ACTION = "create-site-font-style";
        public const string LABEL = "Add a Font Style";

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        public CreateFontStyle(PluginView view) : base(view)
        {
            ContainsInput = true;
            IsButton = true;
            Icon = "plus-circle";
            // Makes the view reload after a successful submit so the new style appears in the
            // list.
            RefreshAfter = true;
        }

        public override string Name => ACTION;
        public override string Label => LABEL;
        public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
        {
            var selector = req.Request.P("name");
            // Only the selector is checked here; font size and CSS are passed on as received,
            // matching their optional form fields.
            if (selector.IsEmpty())
            {
                req.SetErrorMessage("You must enter a selector.");
                return false;
            }

            // The keys match the form field names, and every new style starts with active set to
            // 1.
            API.FontStyles.Create(new System.Collections.Generic.Dictionary<string, string>
            {
                { "active", "1" },
                { "name", selector },
                { "fontsize", req.Request.P("fontsize") },
                { "css", req.Request.P("css") }
            });

            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            var input = new Input { Title = LABEL, Type = Selmelio.Module.Do.Input.Types.Modal };
            input.AddField("Selector", InputFieldTypes.Text, "name");
            input.AddField("Font Size", InputFieldTypes.FloatMin1, "fontsize").IsRequired = false;
            input.AddField("CSS", InputFieldTypes.TextArea, "css").IsRequired = false;
            return input;
        }
    }
}

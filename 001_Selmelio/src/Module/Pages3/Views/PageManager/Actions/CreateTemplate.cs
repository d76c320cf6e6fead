/*
 * Turns the page the manager is open on into a reusable template. Input asks for a template name
 * under the key "name". OnRequest finds the page by AppId and hands the page and that name to
 * Templates.CreateFrom, which decides whether the template can be made. The created template is
 * not used further here.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PageManager.Actions
{
    public class CreateTemplate : PluginViewAction
    {
        public const string ACTION = "CreateTemplate";

        public CreateTemplate(PluginView view)
            : base(view)
        {
            Icon = "arrow-circle-o-right";
            ContainsInput = true;
            IsButton = true;
            RefreshAfter = true;
        }

        public override string Name
        {
            get
            {
                return ACTION;
            }
        }

        public override string Label
        {
            get
            {
                return "Convert to Template";
            }
        }

        public override System.Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke
        {
            get
            {
                return OnRequest;
            }
        }

        private API API
        {
            get
            {
                return WEBSITE.PagesAPI();
            }
        }

        private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
        {
            Page page;

            if (!API.Pages.Get(req.AppId, out page))
            {
                req.SetErrorMessage("Page not found.");

                return false;
            }

            Template template;
            string error;

            // CreateFrom reports failure through its bool result and an error text, which is shown
            // to the user unchanged. The action succeeds only when CreateFrom does.
            if (!API.Templates.CreateFrom(page, req.Q("name"), out template, out error))
            {
                req.SetErrorMessage(error);

                return false;
            }

            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            Input input = new Input()
            {
                Title = Label
            };

            // The "name" key here is the one OnRequest reads with Q.
            input.AddField("Template Name", InputFieldTypes.TextBox, "name");

            return input;
        }
    }
}

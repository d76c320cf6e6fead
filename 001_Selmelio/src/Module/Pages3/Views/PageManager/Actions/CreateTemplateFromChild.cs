/*
 * Converts a page into a template through Templates.CreateFrom, using the same "name" form field
 * as the manager's own Convert to Template action. It differs in two ways: it is set up as a
 * non-button action, and it picks the page by the request's Id instead of AppId.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PageManager.Actions
{
    public class CreateTemplateFromChild : PluginViewAction
    {
        public const string ACTION = "CreateTemplateFromChild";

        public CreateTemplateFromChild(PluginView view)
            : base(view)
        {
            Icon = "arrow-circle-o-right";
            ContainsInput = true;
            // IsButton is false here, unlike the otherwise matching CreateTemplate action.
            IsButton = false;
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

            // req.Request.Id is used, not req.AppId, so the page converted can differ from the
            // page the manager is open on.
            if (!API.Pages.Get(req.Request.Id, out page))
            {
                req.SetErrorMessage("Page not found.");

                return false;
            }

            Template template;
            string error;

            // Any failure text comes from CreateFrom and is passed through unchanged.
            if (!API.Templates.CreateFrom(page, req.Q("name"), out template, out error ))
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

            input.AddField("Template Name", InputFieldTypes.TextBox, "name");

            return input;
        }
    }
}

/*
 * Turns a page picked by the request's Id into a template from the pages manager. Input looks the
 * page up to prefill the name box with the page's name, in a postback form. OnRequest looks it up
 * again, hands the name from req.Post to Templates.CreateFrom and, on success, switches the view
 * to its "templates" tab.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class CreateTemplate : PluginViewAction
    {
        public const string ACTION = "CreateTemplate";

        public CreateTemplate(PluginView view)
            : base(view)
        {
            Icon = "arrow-circle-o-right";
            ContainsInput = true;
            IsButton = false;
            RefreshAfter = false;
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

            // The page comes from req.Request.Id, so both Input and OnRequest depend on that id
            // being on the request.
            if (!API.Pages.Get(req.Request.Id, out page))
            {
                req.SetErrorMessage("Page not found.");

                return false;
            }

            Template template;
            string error;

            // The name is read from req.Post, to match the postback form type set in Input.
            if (!API.Templates.CreateFrom(page, req.Post.Get("name"), out template, out error))
            {
                req.SetErrorMessage(error);

                return false;
            }

            // On success the view is switched to the "templates" tab.
            req.AddSwitchToTabResponse("templates");

            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            Page page;

            if (!API.Pages.Get(req.Request.Id, out page))
            {
                req.SetErrorMessage("Page not found.");

                // When the page is missing, no form is built; null is returned and the error
                // message is set instead.
                return null;
            }

            Input input = new Input()
            {
                Title = Label,
                Type = Selmelio.Module.Do.Input.Types.PostBack
            };

            input.AddField("Template Name", InputFieldTypes.TextBox, "name", page.Name);

            return input;
        }
    }
}

/*
 * Adds a search term to the page the manager is open on. Input shows one text box in a postback
 * form. OnRequest finds the page by AppId and creates a PageSearchTerm model bound to that page,
 * taking its Name from the value P returns for "name".
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Pages3.Views.PageManager.Actions
{
    public class CreateSearchTerm : PluginViewAction
    {
        public const string ACTION = "CreateSearchTerm";

        public CreateSearchTerm(PluginView view)
            : base(view)
        {
            Icon = "plus";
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
                return "Create Search Term...";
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
            Page parent;

            // Without the page there is nothing to attach the term to, so the action fails with an
            // error message.
            if (!API.Pages.Get(req.AppId, out parent))
            {
                req.SetErrorMessage("Page not found.");

                return false;
            }
            
            // The model is built with the parent page and added through that page's own
            // SearchTerms collection, so the term belongs to this page.
            parent.SearchTerms.Create(new PageSearchTerm.Model(parent) 
            {
                Name = req.Request.P("name")
            });

            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            Input input = new Input()
            {
                Title = Label,
                Type = Selmelio.Module.Do.Input.Types.PostBack
            };

            // The field key "name" must match the key OnRequest passes to P.
            input.AddField("Search Term", InputFieldTypes.TextBox, "name");
            
            return input;
        }
    }
}

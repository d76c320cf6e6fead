/*
 * Adds a 301 redirect that points an old slug at the page the manager is open on. Input builds a
 * one-field form whose "name" value OnRequest reads back. OnRequest finds the page by AppId,
 * normalizes and checks the slug, then creates the redirect on that page. Every lookup goes
 * through the API property, which calls WEBSITE.PagesAPI() again on each access.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.PageManager.Actions
{
    public class Create301 : PluginViewAction
    {
        public const string ACTION = "create-301";

        public Create301(PluginView view)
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
                return "Create 301 Redirect...";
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

            string slug = req.Q("name");

            if (slug.IsEmpty())
            {
                req.SetErrorMessage("You must enter a slug to redirect from.");

                return false;
            }

            // A missing leading slash is rejected rather than added, so "old-page" fails here
            // while "/old-page" passes.
            if (!slug.StartsWith("/"))
            {
                req.SetErrorMessage("The slug must start with a '/'");

                return false;
            }

            // Only the trailing slash is filled in, so "/old-page" becomes "/old-page/". The
            // duplicate checks below therefore compare the normalized form.
            if (!slug.EndsWith("/"))
            {
                slug += "/";
            }

            // Pages with the same slug block creation only while they are enabled; a disabled page
            // with that slug does not stop the redirect.
            if (API.Pages.All.Values.Any(p => p.IsEnabled && p.Slug.IsSameAs(slug)))
            {
                req.SetErrorMessage("An enabled page already exists with that slug. Please disable it or delete it.");

                return false;
            }

            // This check scans redirects across all pages through API.Pages.Page301s, and again
            // only enabled ones count. The new redirect is created under this page's own
            // collection.
            if (API.Pages.Page301s.All.Values.Any(p => p.IsEnabled && p.Name.IsSameAs(slug)))
            {
                req.SetErrorMessage("There is already an active 301 redirect with that same slug.");

                return false;
            }

            // The redirect is created from a field dictionary keyed "name", the same key the form
            // field uses.
            page.Page301s.Create(new Dictionary<string, string>()
            { 
                { "name", slug }
            });

            return true;
        }

        public override Selmelio.Module.Do.Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            Selmelio.Module.Do.Input input = new Selmelio.Module.Do.Input()
            {
                Title = Label
            };

            input.AddField("What slug would you like to redirect to this page?",
                Selmelio.Module.Do.InputFieldTypes.TextBox,
                "name");

            return input;
        }
    }
}

/*
 * Creates a child page under the page the manager is open on, optionally seeded from a template.
 * Input offers a title box and, when any templates exist, a template picker. OnRequest turns the
 * title into a path segment, appends it to the parent's slug, gets or creates the page for that
 * slug and installs the chosen template. On success it answers with an edit response for the page
 * in the "pages3" module.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.PageManager.Actions
{
    public class CreatePage : PluginViewAction
    {
        public const string ACTION = "CreatePage";

        public CreatePage(PluginView view)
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
                return "Create Page...";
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

            if (!API.Pages.Get(req.AppId, out parent))
            {
                req.SetErrorMessage("Page not found.");

                return false;
            }

            string Name = req.Q("name");

            if (Name.IsEmpty())
            {
                req.SetErrorMessage("You must enter a page title.");

                return false;
            }

            // The child slug is the parent slug, then the cleaned title, then "/". For example, a
            // parent of "/about/" and a cleaned title of "team" give "/about/team/". The parent
            // slug is joined as is, so it must already end in "/".
            string CleanUrl = Name.ToSlug();
            string Slug = parent.Slug + CleanUrl + "/";

            Page page = API.Pages.GetOrCreate(Slug);

            Template template;

            // A template is installed only when Get finds one for the "templateid" value;
            // otherwise the page stays as GetOrCreate returned it.
            if (API.Templates.Get(req.Request.QInt("templateid"), out template))
            {
                template.InstallTo(page);
            }

            // The edit response carries the page's Id, so the client can open the page that was
            // just got or created.
            req.AddEditResponse("pages3", page.Id);

            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            Input input = new Input()
            {
                Title = Label,
                Width = 900,
                NumberOfColumns = 1
            };

            input.AddField("Page Title", InputFieldTypes.TextBox, "name");

            // The picker is shown only when at least one template exists, and its default value is
            // "0".
            if (API.Templates.All.Any())
            {
                input.AddField<Template>("Template", "templateid", "0", API.Templates.All.Values);
            }

            return input;
        }
    }
}

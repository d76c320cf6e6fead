/*
 * Creates a page at any slug the user types, from the site-wide pages manager rather than under a
 * parent page. OnRequest normalizes the slug, gets or creates the page for it, installs the chosen
 * template if one is found and answers with an edit response for the page. Input pairs a slug box
 * with an optional template picker that is shown only when templates exist.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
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
            // The slug is trimmed and lower-cased first. For example, " Sale/Widgets " becomes
            // "sale/widgets", and the two slash steps below turn it into "/sale/widgets/".
            string Slug = req.Q("slug").Trim().ToLower();

            // A lone "/" is refused along with empty input, so this action never targets the path
            // made of just the slash.
            if (Slug.IsEmpty() || Slug == "/")
            {
                req.SetErrorMessage("You must enter a page slug.");

                return false;
            }

            // A missing leading slash is added here, whereas the single-page Create301 rejects
            // one.
            if (!Slug.StartsWith("/"))
            {
                Slug = "/" + Slug;
            }

            if (!Slug.EndsWith("/"))
            {
                Slug = Slug + "/";
            }

            Page page = API.Pages.GetOrCreate(Slug);

            Template template;

            // A template is installed only when Get finds one for the "templateid" value.
            if (API.Templates.Get(req.Request.QInt("templateid"), out template))
            {
                template.InstallTo(page);
            }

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

            input.AddField("Page Slug (for example: /sale-of-the-day/widgets/)", InputFieldTypes.TextBox, "slug");

            if (API.Templates.All.Any())
            {
                // IsRequired is set false so the form can be sent with no template chosen.
                input.AddField<Template>("Template", "templateid", "0", API.Templates.All.Values)
                    .IsRequired = false;
            }
            
            return input;
        }
    }
}

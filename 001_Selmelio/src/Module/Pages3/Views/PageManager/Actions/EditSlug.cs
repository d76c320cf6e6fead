/*
 * Lets the user change the last path segment of a page and then rebuilds its path. EditSlug finds
 * the page through GetIdFor, cleans the submitted value and rejects a clash with a sibling. It
 * then stores the value on page.Path and queues the path regeneration and a lookup refresh on
 * WEBSITE.ActionQueue. EditChildPageSlug is the same action under another name and without a
 * button. ToHtml hides both for the item with Id 1 and for pages without a parent.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.PageManager.Actions
{
    /// <summary>
    /// Inherits all behaviour from EditSlug; only the action name and the button flag differ, so
    /// both can be registered on one view.
    /// </summary>
    public class EditChildPageSlug : EditSlug
    {
        public EditChildPageSlug(PluginView view)
            : base(view)
        {
            IsButton = false;
        }

        public override string Name
        {
            get
            {
                return "EditChildPageSlug";
            }
        }
    }

    public class EditSlug : PluginViewAction<Page>
    {
        public const string ACTION = "EditSlug";

        public EditSlug(PluginView view)
            : base(view)
        {
            Icon = "pencil";
            ContainsInput = true;
            IsButton = true;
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
                return "Edit Slug...";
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

            // GetIdFor(this) supplies the page id for both OnRequest and Input, so the form and
            // the save act on the same page.
            if (!API.Pages.Get(req.GetIdFor(this), out page))
            {
                req.SetErrorMessage("Page not found.");

                return false;
            }

            // The text is cleaned with ToSlug before the empty check, so input that cleans down to
            // nothing is treated the same as no input.
            string CleanUrl = req.Request.P("cleanurl").ToSlug();

            if (CleanUrl.IsEmpty())
            {
                req.SetErrorMessage("No data received.");

                return false;
            }

            Page parent;

            // Sibling clashes are checked only when the page has a parent that can be found. The
            // page itself is excluded by Id, so saving its current slug again passes.
            if (page.ParentId > 0 && API.Pages.Get(page.ParentId, out parent))
            {
                if (parent.Children.All.Any(p => p.Id != page.Id && p.CleanUrl.IsSameAs(CleanUrl)))
                {
                    req.SetErrorMessage("Another page already exists with that same slug.");

                    return false;
                }
            }

            // Only CleanUrl is set at this point; the full path is rebuilt by the queued work.
            page.Path.CleanUrl = CleanUrl;

            // Regeneration and InvalidateLookUps run in one queued delegate, with lookups
            // invalidated after the path is rebuilt.
            WEBSITE.ActionQueue.Add(() =>
            {
                string error;

                page.Path.Generate(out error);

                WEBSITE.PagesAPI().Pages.InvalidateLookUps();
            });

            req.AddToastResponse("This page's slug has been updated.");

            return true;
        }

        public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            Page page;

            if (!API.Pages.Get(req.GetIdFor(this), out page))
            {
                req.SetErrorMessage("Page not found.");

                return null;
            }

            Input input = new Input()
            {
                Title = Label,
                Width = 1000,
                Type = Selmelio.Module.Do.Input.Types.PostBack
            };

            // The field is prefilled with the page's current CleanUrl under the "cleanurl" key
            // that OnRequest reads.
            input.AddField("Page Slug", InputFieldTypes.TextBox, "cleanurl", page.CleanUrl);

            return input;
        }

        /// <summary>
        /// Returning an empty string hides the action for the page with Id 1 and for any page whose
        /// ParentId is below 1.
        /// </summary>
        public override string ToHtml(string template, Page item)
        {
            if (item.Id == 1 || item.ParentId < 1)
            {
                return string.Empty;
            }

            return base.ToHtml(template, item);
        }
    }
}

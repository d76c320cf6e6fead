/*
 * Renumbers a panel group's sections into name order. After finding the group by AppId, it sorts
 * all sections by Name with the default string comparer. It writes positions 0, 1, 2 and so on
 * into each section's list order under the group's ListOrderKey, then invalidates the group's
 * cached arrays. The Input form asks only for a confirmation.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.Views.ControlPanelGroupManagerView.Actions
{
    public class SortByName : PluginViewAction
    {
        public const string ACTION = "SortByName";

        public SortByName(PluginView view) : base(view)
        {
            Icon = "sort";
            ContainsInput = true;
            RefreshAfter = true;
            IsButton = true;
        }

        private SolriVan API => WEBSITE.SolriVanAPI();
        public override string Name => ACTION;

        public override string Label => "Sort Alphabetical";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            if (!API.Sliders.Groups.Get(req.AppId, out var group))
            {
                req.SetErrorMessage("Panel group not found.");
                return false;
            }

            var i = 0;
            // ToArray fixes the sorted sequence before any order is written. For sections named
            // Footer, Banner and Carousel, the positions become Banner 0, Carousel 1 and Footer 2.
            foreach (var section in group.Sections.All.OrderBy(x => x.Name).ToArray())
            {
                section.ListOrders.Update(group.Sections.ListOrderKey, i);
                ++i;
            }
            // The group's ordered list is cached; it is read again with the new orders.
            group.Sections.InvalidateArrays();

            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            var input = new Input
            {
                Title = "Create a Panel"
            };
            input.AddConfirmation("sure");

            return input;
        }
    }
}

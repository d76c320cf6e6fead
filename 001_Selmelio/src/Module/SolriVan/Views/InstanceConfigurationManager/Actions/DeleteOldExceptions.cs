/*
 * Deletes logged exceptions whose last occurrence is older than a number of days entered in the
 * form, which defaults to 90. It rejects values below 1, selects the matching exceptions and
 * deletes them in one call. It then refreshes the exception collection and reports the count in a
 * toast. A failed delete returns its message as the error.
 */
using System;
using Selmelio.Module.Do;
using Selmelio.Module.Do.Fields;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;
using Selmelio.Database.Collections;

namespace Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Actions
{
    public class DeleteOldExceptions : PluginViewAction
    {
        public const string ACTION = "DeleteOldExceptions";

        public DeleteOldExceptions(PluginView view) : base(view)
        {
            Icon = "trash";
            ContainsInput = true;
            IsButton = true;
            RefreshAfter = true;
        }

        public override string Name => ACTION;

        public override string Label => "Delete Old Exceptions...";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            var days = req.Request.PInt("days");
            if (days < 1)
            {
                req.SetErrorMessage("Invalid value entered.");
                return false;
            }

            // The cut-off is midnight today minus the given days. With 90 days, an exception last
            // seen 91 days ago is deleted and one last seen 89 days ago stays.
            var cutDate = DateTime.Now.Date.AddDays(-days);            
            // ToArray fixes the selection, so the same items are both deleted and counted in the
            // toast.
            var items = WEBSITE.Exceptions.All.Values.Where(em => em.LastOccurence < cutDate).ToArray();
            if (!WEBSITE.Exceptions.Delete(items, out var message))
            {
                req.SetErrorMessage(message);
                return false;
            }

            WEBSITE.Exceptions.Refresh();
            req.AddToastResponse($"You just cleared out {items.Length} old exceptions.");

            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            var input = new Input
            {
                Title = "Delete Old Exceptions...",
                Type = Do.Input.Types.Submit
            };

            input.AddField("Delete all exceptions older than this many days", InputFieldTypes.Integer, "days", "90");

            return input;
        }
    }
}

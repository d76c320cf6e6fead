/*
 * Backs a per-row action on the templates table that clears a template's trigger. It fetches the
 * template by the request Id and fails with a message when none is found. Otherwise it sets
 * TriggerType to an empty string, which needs no input form.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class RemoveHook : PluginViewAction
    {
        public new const string ACTION = "remove-hook";
        public RemoveHook(PluginView view) : base(view)
        {
            Icon = "remove";
            ContainsInput = false;
            IsButton = false;
            RefreshAfter = true;
        }
        private API API => WEBSITE.EmailsAPI();
        public override string Name => ACTION;
        public override string Label => "Remove Trigger";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            Template template = API.Templates.Get(req.Request.Id);
            if (template == null)
            {
                req.SetErrorMessage("Template not found.");
                return false;
            }
            // An empty string, not null, is written here; AssignHook writes trigger keys into the
            // same property.
            template.TriggerType = string.Empty;
            return true;
        }        
    }
}

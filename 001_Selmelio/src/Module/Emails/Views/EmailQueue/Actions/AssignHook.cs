/*
 * Backs a row action that links an email template to a trigger. Input builds a form that lists
 * every known trigger, sorted by name, and preselects the template's current TriggerType.
 * OnRequest reads the submitted "triggertype" value and checks that the trigger lookup finds it
 * before writing it to the template. Both steps fetch the template by the request Id and stop with
 * an error message when it is missing.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class AssignHook : PluginViewAction
    {
        public new const string ACTION = "assign-hook";
        public AssignHook(PluginView view) : base(view)
        {
            Icon = "map-pin";
            ContainsInput = true;
            IsButton = false;
            RefreshAfter = true;
            // The logger is created lazily, on first access to Logger, rather than when the action
            // is constructed.
            _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
        }
        private API API => WEBSITE.EmailsAPI();
        public override string Name => ACTION;
        public override string Label => "Trigger";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            Template template = API.Templates.Get(req.Request.Id);
            if (template == null)
            {
                req.SetErrorMessage("Template not found.");
                return false;
            }
            string triggerType = req.Request.Q("triggertype");
            Trigger trigger = API.Triggers.Get(triggerType);
            if (trigger == null)
            {
                req.SetErrorMessage("Trigger not found.");
                return false;
            }            
            // Stores the submitted string rather than the Trigger object, so the saved value is
            // exactly the key that Triggers.Get accepted above.
            template.TriggerType = triggerType;
            return true;
        }
        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            Template template = API.Templates.Get(req.Request.Id);
            if (template == null)
            {
                req.SetErrorMessage("Template not found.");
                // Input returns null only after recording the error, so the caller gets no form
                // for a missing template.
                return null;
            }
            Input input = new Input();
            input.Title = "Assign Hook";
            // The field key "triggertype" must match the name OnRequest reads, and the template's
            // current TriggerType is passed as the default selection.
            var fldOptions = input.AddField("Select the Trigger", InputFieldTypes.List, "triggertype", template.TriggerType);
            foreach (Trigger trigger in API.Triggers.All.Values.OrderBy(k => k.Name))
            {
                fldOptions.AddOption(trigger.Name, trigger.FullName);
            }
            return input;
        }
        private Lazy<ConsoleLogger> _Logger { get; }
        private ConsoleLogger Logger => _Logger.Value;
    }
}

/*
 * Backs a toolbar button that creates an email template from a three-field form. Input asks for a
 * name, a subject and an optional body. OnRequest copies those three submitted values into a
 * dictionary keyed "name", "subject" and "body" and hands it to Templates.Create.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class CreateTemplate : PluginViewAction
    {
        public new const string ACTION = "create-template";
        public CreateTemplate(PluginView view) : base(view)
        {
            Icon = "plus-circle";
            ContainsInput = true;
            IsButton = true;
            RefreshAfter = true;
            _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
        }
        private API API => WEBSITE.EmailsAPI();
        public override string Name => ACTION;
        public override string Label => "Create a Template";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // These keys must stay in step with the field keys declared in Input, since each value
            // is read by that key.
            Dictionary<string, string> modifications = new Dictionary<string, string>
            {
                { "name",req.Q("name") }, { "subject",req.Q("subject") }, { "body", req.Q("body") }
            };
            Template template = API.Templates.Create(modifications);            
            // OnRequest returns true whenever Create returns without throwing; the returned
            // template is not inspected.
            return true;
        }
        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            Input input = new Input();
            input.Title = "Create an Email Template";
            input.AddField("Name", InputFieldTypes.Text, "name");
            input.AddField("Subject Line", InputFieldTypes.Text, "subject");
            // Only the body is marked optional, so name and subject keep the field's default
            // requirement.
            input.AddField("Body", InputFieldTypes.TextArea, "body").IsRequired = false;
            return input;
        }
        private Lazy<ConsoleLogger> _Logger { get; }
        private ConsoleLogger Logger => _Logger.Value;
    }
}

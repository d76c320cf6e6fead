/*
 * Defines the tab listing email templates sorted by name. It shows each template's trigger and
 * offers the AssignHook and RemoveHook actions plus open and delete buttons.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Emails.Views.EmailQueue.Actions;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;

namespace Selmelio.Module.Emails.Views.EmailQueue.Tabs
{
    public class Templates : PluginViewTab<Template>
    {
        public new const string NAME = "templates";
        public new const string LABEL = "Templates";
        public Templates(Instance req) : base(req, NAME, LABEL) { Icon = "mail-reply-all"; }
        private API API => WEBSITE.EmailsAPI();
        public override void Configure()
        {
            // Tables
            var emails = AddTable(() => API.Templates.All.Values.OrderBy(e=>e.Name));
            emails.Columns.Add("Internal Name",(i) => i.Name);
            emails.Columns.Add("E-Mail Subject Line", (i) => i.Subject);
            emails.Columns.Add("Trigger", TriggerFor);
            // Both actions are looked up on the view by type, so they must be registered in
            // View.Configure.
            emails.Columns.Add(View.FindAction(typeof(AssignHook)));
            emails.Columns.Add(View.FindAction(typeof(RemoveHook)));
            emails.Columns.AddEditButton("Open");
            emails.Columns.AddDeleteButton();
        }

        /// <summary>
        /// Returns a blank cell when the template has no resolved Trigger; otherwise it shows the
        /// trigger's Name.
        /// </summary>
        private string TriggerFor(Template template)
        {
            if (template.Trigger == null) return string.Empty;
            return template.Trigger.Name;
        }
    }
}

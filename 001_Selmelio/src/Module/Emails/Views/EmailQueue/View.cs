/*
 * Registers the email-queue view in the Emails module. Configure adds the eight actions that the
 * tabs later look up by type, and CreateInstance builds an Instance for each request.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Emails.Views.EmailQueue.Actions;
using Selmelio.Module.Emails.Views.EmailQueue.Tabs;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Emails.Views.EmailQueue
{
    public class View : PluginView
    {
        /// <summary>
        /// Name doubles as the Section value returned below.
        /// </summary>
        public const string Name = "email-queue";
        public View(iWebsite website) : base(website)
        { }
        public override string Module => "Emails";
        public override string Section => Name;
        public override void Configure()
        {
            // Every action a tab resolves with FindAction must be added here, or the lookup has
            // nothing to find.
            AddAction(new Delete(this));
            AddAction(new Send(this));
            AddAction(new AssignHook(this));
            AddAction(new CreateTemplate(this));
            AddAction(new RemoveHook(this));
            AddAction(new Actions.Settings(this));
            AddAction(new Test(this));
            AddAction(new DeleteOld(this));
        }
        public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
    }
}

using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Emails.Views.EmailView
{
    /// <summary>
    /// The view of one email of the queue (the instance id is the email's id): its recipients.
    /// </summary>
    public class View : PluginView
    {
        public const string Name = "email-view";
        public View(iWebsite website) : base(website)
        { }
        public override string Module => "Emails";
        public override string Section => Name;
        /// <summary>
        /// The view has no actions of its own.
        /// </summary>
        public override void Configure()
        {
        }
        public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
    }

    public class Instance : PluginViewInstance
    {
        private API API => WEBSITE.EmailsAPI();

        public Instance(View view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }

        /// <summary>
        /// An id that is no email leaves the view without tabs.
        /// </summary>
        public override void Configure()
        {
            if (!API.Emails.Get(AppId, out Email email))
            {
                Title = "Email not found";
                return;
            }
            Title = email.Subject;
            SubTitles.Add(email.Date.ToString("yyyy-MM-dd HH:mm"));
            Tabs.Add(new Tabs.Recipients(this, email));
        }
    }
}

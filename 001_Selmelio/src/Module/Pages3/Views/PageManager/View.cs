/*
 * Defines the page manager view of the "pages3" module, whose Section is the "page-manager" name.
 * Configure registers the eight actions the view offers, and CreateInstance builds the Instance
 * that loads a single page.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.SolriVan;

namespace Selmelio.Module.Pages3.Views.PageManager
{
    public class View : Selmelio.Module.SolriVan.PluginView
    {
        public const string Name = "page-manager";

        public View(iWebsite website)
            : base(website)
        {
        }

        public override string Module
        {
            get
            {
                return "pages3";
            }
        }

        public override string Section
        {
            get
            {
                return Name;
            }
        }

        public override void Configure()
        {
            AddAction(new Actions.Create301(this));
            AddAction(new Actions.CreatePage(this));
            AddAction(new Actions.CreateTemplate(this));
            AddAction(new Actions.CreateTemplateFromChild(this));
            AddAction(new Actions.GenerateSlug(this));
            AddAction(new Actions.CreateSearchTerm(this));
            // EditSlug and EditChildPageSlug are registered separately; they share one handler but
            // carry different names.
            AddAction(new Actions.EditSlug(this));
            AddAction(new Actions.EditChildPageSlug(this));
        }

        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            // The spid, id and field values are passed straight through to the Instance
            // constructor.
            return new Instance(this, spid, id, field);
        }
    }
}

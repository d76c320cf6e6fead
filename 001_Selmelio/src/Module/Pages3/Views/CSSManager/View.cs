/*
 * Registers the CSS manager admin view and its per-request instance. AddTo puts a management
 * button for the view into a slider section. The view's Configure registers five actions, and
 * CreateInstance returns the Instance class below, whose own Configure sets the title and adds
 * four tabs.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.CSSManager.Actions;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Pages3.Views.CSSManager
{
/////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginView))]
    public class View : PluginView
    {
        /// <summary>
        /// The new modifier hides the inherited Name with this view key. Section returns the same
        /// value, and AddTo passes it to the management button.
        /// </summary>
        public new const string Name = "pages3-css-manager";

        public static void AddTo(SliderSection sliderSection)
        {
            sliderSection.Buttons.AddManagementButton("CSS Manager", Name, "pages3-css-files-label", "css3");
        }

        public View(iWebsite website) : base(website)
        {
        }

        public override string Module => "pages3";

        public override string Section => Name;

        public override void Configure()
        {
            // Each action is built with this view as its owner.
            AddAction(new CreateCSSEntry(this));
            AddAction(new CreateFontStyle(this));
            AddAction(new UploadCSSFile(this));
            AddAction(new UploadFavIcon(this));
            AddAction(new RebuildCSS(this));
        }

        /// <summary>
        /// The spid, id and field values are passed straight through to this namespace's Instance
        /// constructor.
        /// </summary>
        public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(this, spid, id, field);
        }
    }

/////////////////////////////////////////////////////////////////////
    [Impl(typeof(Instance))]
    public class Instance : PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }

        public override void Configure()
        {
            Title = "CSS Manager";

            // Tabs are added in the order CSS entries, CSS files, colours, font styles, and each
            // tab receives this instance.
            Tabs.Add(new Tabs.CSSEntries(this));
            Tabs.Add(new Tabs.CssFiles(this));
            Tabs.Add(new Tabs.Colours(this));
            Tabs.Add(new Tabs.FontStyles(this));
        }
    }
}

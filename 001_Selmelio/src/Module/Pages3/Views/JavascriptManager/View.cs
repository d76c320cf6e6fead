/*
 * Registers the Javascript manager admin view and its per-request instance. AddTo adds a
 * management button keyed by the view's Name, and the view registers the upload and rebuild
 * actions. CreateInstance returns the Instance below, which sets the title and adds the files and
 * compilers tabs.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.JavascriptManager.Actions;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Pages3.Views.JavascriptManager
{
/////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginView))]
    public class View : PluginView
    {
        /// <summary>
        /// Hides the inherited Name with this view key; Section returns the same value.
        /// </summary>
        public new const string Name = "pages3-javascript-manager";

        public static void AddTo(SliderSection sliderSection)
        {
            sliderSection.Buttons.AddManagementButton("Javascript Manager", Name, "pages3-javascript-files-label", "jsfiddle");
        }

        public View(iWebsite website) : base(website)
        {
        }

        public override string Module => "pages3";

        public override string Section => Name;

        public override void Configure()
        {
            AddAction(new UploadJavascriptFile(this));
            AddAction(new RebuildJavascript(this));
        }

        /// <summary>
        /// Returns this namespace's Instance, whose Configure supplies the tabs. The spid, id and
        /// field values pass through unchanged.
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
            Title = "Javascript Manager";

            Tabs.Add(new Tabs.JavascriptFiles(this));
            Tabs.Add(new Tabs.Compilers(this));
        }
    }
}

using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do.Views.FormManager.Actions;
using Selmelio.Module.Do.Views.FormManager.Tabs;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Do.Views.FormManager;

/// <summary>
/// Manages the fields of a modal form.
/// </summary>
public class View : PluginView
{
    /// <summary>
    /// The name for this view.
    /// </summary>
    public new const string Name = "do-form-manager";

    /// <summary>
    /// Should be instantiated only by a host receiving custom content.
    /// </summary>
    /// <param name="website"></param>
    public View(iWebsite website) : base(website)
    {
    }

    /// <summary>
    /// Default settings.
    /// </summary>
    public override string Module => API.Module;

    /// <summary>
    /// Default settings.
    /// </summary>
    public override string Section => Name;

    /// <summary>
    /// Adds common actions permission for this view.
    /// </summary>
    public override void Configure()
    {
        // Delegates to the static overload so another view can register the same actions.
        Configure(this);
    }

    /// <summary>
    /// Creates a view instance.
    /// </summary>
    /// <param name="spid"></param>
    /// <param name="id"></param>
    /// <param name="field"></param>
    /// <returns></returns>
    public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
    {
        return new Instance(this, spid, id, field);
    }

    /// <summary>
    /// Shared action setup; any PluginView can call it to offer field creation and testing.
    /// </summary>
    public static void Configure(PluginView view)
    {
        view.AddAction(new CreateField(view));
        view.AddAction(new TestForm(view));
    }
}

/// <summary>
/// Handles producing content for an instance of the view.
/// </summary>
public class Instance : PluginViewInstance
{
    /// <summary>
    /// Instantiated automatically to handle a request on this instance of the view.
    /// </summary>
    /// <param name="view"></param>
    /// <param name="spid"></param>
    /// <param name="id"></param>
    /// <param name="field"></param>
    public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
    {
    }

    private API API => this.WEBSITE.DoAPI();

    /// <summary>
    /// Sets the title of this view.
    /// </summary>
    public override void Configure()
    {
        // AppId selects the form; an unknown id shows a "not found" title and adds no tabs.
        if (!API.Forms.Get(this.AppId, out Form form))
        {
            this.Title = "Form not found";
            return;
        }

        this.Title = form.Name;
        this.SubTitles.Add("Modal Form Manager");

        Configure(this, form);
    }

    /// <summary>
    /// Shared tab setup, usable by other instances that show a form's fields.
    /// </summary>
    public static void Configure(PluginViewInstance instance, Form form)
    {
        instance.Tabs.Add(new Tabs.Fields(instance, form));
    }
}

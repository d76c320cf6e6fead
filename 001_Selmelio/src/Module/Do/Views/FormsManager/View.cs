using Selmelio.Module.SolriVan;
using Selmelio.Module.Do.Views.FormsManager.Actions;
using Selmelio.Module.Do.Views.FormsManager.Tabs;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Do.Views.FormsManager;

/// <summary>
/// Manages the modal forms.
/// </summary>
public class View : PluginView
{
    /// <summary>
    /// The name for this view.
    /// </summary>
    public new const string Name = "do-forms-manager";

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
        // Registers the view's actions; the Forms tab refers to TestForm by type for its row
        // action.
        AddAction(new CreateForm(this));
        AddAction(new TestForm(this));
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
        // Each request gets its own Instance, built from the spid, id and field arguments.
        return new Instance(this, spid, id, field);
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

    /// <summary>
    /// Sets the title of this view.
    /// </summary>
    public override void Configure()
    {
        // The title is fixed and the view has only the Forms tab.
        this.Title = "Modal Forms Manager";

        this.Tabs.Add(new Tabs.Forms(this));
    }
}

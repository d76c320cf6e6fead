using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Do.Views.FormFieldManager;

/// <summary>
/// Manages the options of a modal form field.
/// </summary>
public class View : PluginView
{
    /// <summary>
    /// The name for this view.
    /// </summary>
    public new const string Name = "do-form-field-manager";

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
        // The only action offered here is creating an option.
        AddAction(new Actions.CreateOption(this));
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
        // AppId selects the field; if none exists the title reports it and no tab is added.
        if (!API.Forms.Fields.Get(this.AppId, out FormField formField))
        {
            this.Title = "Field not found";
            return;
        }

        // The field's question doubles as the page title.
        this.Title = formField.Question;
        this.SubTitles.Add("Modal Form Field Manager");

        this.Tabs.Add(new Tabs.Options(this, formField));
    }
}

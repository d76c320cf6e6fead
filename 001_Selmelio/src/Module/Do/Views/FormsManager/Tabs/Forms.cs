using Selmelio.Module.SolriVan;
using Selmelio.Module.Do.Views.FormsManager.Actions;
using System.Linq;

namespace Selmelio.Module.Do.Views.FormsManager.Tabs;

/// <summary>
/// Lists the modal forms.
/// </summary>
public class Forms : PluginViewTab<Form>
{
    /// <summary>
    /// The name for this view tab.
    /// </summary>
    public new const string NAME = "Forms";

    /// <summary>
    /// The label displayed to the user for this view tab.
    /// </summary>
    public new const string LABEL = "Forms";

    /// <summary>
    /// Instantiated by a view to build the content for this tab.
    /// </summary>
    /// <param name="req"></param>
    public Forms(Instance req) : base(req, NAME, LABEL)
    {
        // An icon name taken from the admin UI's icon set.
        this.Icon = "feed";
    }

    private API API => this.WEBSITE.DoAPI();

    /// <summary>
    /// Sets the content for the tab 
    /// </summary>
    public override void Configure()
    {
        // The table gets a delegate rather than a list, so the forms are read again each time it
        // is built.
        var table = this.AddTable(() => API.Forms.All.Values);
        table.Columns.Add("Id", (f) => f.Id);
        table.Columns.Add("Title", (f) => f.Title);
        // Counts every field the form has.
        table.Columns.Add("# of Fields", (f) => f.Fields.All.Count());

        // Show test link to allow anyone who wants to see what the form looks like.
        table.Columns.AddAction(typeof(TestForm));

        table.Columns.AddEditButton();
        table.Columns.AddDeleteButton();
    }
}

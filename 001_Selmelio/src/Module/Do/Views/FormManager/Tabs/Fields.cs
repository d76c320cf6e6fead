using Selmelio.Core;
using Selmelio.Module.SolriVan;
using System.Linq;

namespace Selmelio.Module.Do.Views.FormManager.Tabs;

/// <summary>
/// Lists the fields of a modal form.
/// </summary>
public class Fields : PluginViewTab<FormField>
{
    /// <summary>
    /// The name for this view tab.
    /// </summary>
    public new const string NAME = "Field";

    /// <summary>
    /// The label displayed to the user for this view tab.
    /// </summary>
    public new const string LABEL = "Field";

    /// <summary>
    /// Instantiated by a view to build the content for this tab.
    /// </summary>
    /// <param name="req"></param>
    public Fields(PluginViewInstance req, Form parent) : base(req, NAME, LABEL)
    {
        this.Icon = "dashcube";
        // The parent form is kept so the list, toggles and sorting all act on its field
        // collection.
        this.Parent = parent;
    }

    private Form Parent { get; }

    private API API => this.WEBSITE.DoAPI();

    /// <summary>
    /// Sets the content for the tab 
    /// </summary>
    public override void Configure()
    {
        // Rows follow the form's Ordered field sequence, which EnableSorting rearranges.
        var table = this.AddTable(() => this.Parent.Fields.Ordered);
        table.Columns.Add("Id", (f) => f.Id);
        table.Columns.Add("Question/Label", (f) => f.Question);
        table.Columns.Add("Type", (f) => f.Type.ToName());
        table.Columns.Add("# of Options", (f) => f.Options.All.Count());

        table.Columns.AddEditButton();
        table.Columns.AddDeleteButton();
        // The toggle writes the new status straight to IsRequired.
        table.Columns.AddToggleButton("Required?", (f, status) => f.IsRequired = status, (f) => f.IsRequired);
        table.Columns.AddToggleButton(() => this.Parent.Fields);
        table.EnableSorting(this.Parent.Fields);
    }
}

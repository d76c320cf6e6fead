using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Do.Views.FormManager.Actions;

/// <summary>
/// The default actions used in the Forms Manager Action
/// </summary>
public partial class CreateField : PluginViewAction
{
    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string ACTION = "CreateField";

    /// <summary>
    /// The label of this action.
    /// </summary>
    public new const string LABEL = "Create Field";
    private API API => this.WEBSITE.DoAPI();

    /// <summary>
    /// Instantiated automatically.
    /// </summary>
    /// <param name="view"></param>
    public CreateField(PluginView view) : base(view)
    {
        this.ContainsInput = true;
        this.IsButton = true;
        this.Icon = "plus-circle";
    }

    /// <summary>
    /// Default settings.
    /// </summary>
    public override string Name => ACTION;

    /// <summary>
    /// Default settings.
    /// </summary>
    public override string Label => LABEL;

    /// <summary>
    /// Provides the operation to invoke when this action is requested by a client.
    /// </summary>
    public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;

    private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
    {
        // The form comes from the instance AppId, not from a posted parameter.
        if (!API.Forms.Get(req.AppId, out Form form))
        { req.SetErrorMessage("Form not found"); return false; }

        // The posted integer is cast directly to InputFieldTypes; the cast does not check that the
        // value is a defined member.
        InputFieldTypes fieldtype = (InputFieldTypes)req.Request.PInt("fieldtype");

        var model = new FormField.Model(form, fieldtype)
        {
            Question = req.Request.P("name"),
            NumberOfColumns = req.Request.PInt("numberofcolumns"),
            IsRequired = req.Request.PInt("required").ToBool(),
            DefaultValue = req.Request.P("defaultvalue"),
            Placeholder = req.Request.P("placeholder")
        };

        // The returned field is not used; success depends only on Create returning.
        FormField field = form.Fields.Create(model);
        return true;
    }

    /// <summary>
    /// Creates input fields for ths view.
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
    {
        Input input = new Input() { Title = LABEL, Type = Selmelio.Module.Do.Input.Types.Plain };
        input.AddField("Question", InputFieldTypes.ShortText, "name");
        // Offers every InputFieldTypes value, with ShortText preselected.
        input.AddField<InputFieldTypes>("Type", "fieldtype", InputFieldTypes.ShortText);
        // Zero means the default column count, as the question label says.
        input.AddField("Number of Columns (0=Default)", InputFieldTypes.Number, "numberofcolumns", 0).IsRequired = false;
        input.AddField("Is Required?", InputFieldTypes.YesNo, "required", 0);
        input.AddField("Default Value (optional)", InputFieldTypes.ShortText, "defaultvalue").IsRequired = false;
        input.AddField("Placeholder (optional)", InputFieldTypes.ShortText, "placeholder").IsRequired = false;
        return input;
    }
}

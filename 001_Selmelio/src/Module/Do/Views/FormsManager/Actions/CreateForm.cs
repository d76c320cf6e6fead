using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Do.Views.FormsManager.Actions;

/// <summary>
/// The default actions used in the Forms Manager Action
/// </summary>
public partial class CreateForm : PluginViewAction
{
    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string ACTION = "CreateForm";

    /// <summary>
    /// The label of this action.
    /// </summary>
    public new const string LABEL = "Create Form";
    private API API => WEBSITE.DoAPI();

    /// <summary>
    /// Instantiated automatically.
    /// </summary>
    /// <param name="view"></param>
    public CreateForm(PluginView view) : base(view)
    {
        ContainsInput = true;
        IsButton = true;
        Icon = "plus-circle";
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
        // Validation failures return false with the model's message.
        if (!Form.Model.ReceiveInput<Form>(req.Request, out Form.Model model, out string message))
        { req.SetErrorMessage(message); return false; }

        // After creation the client is sent to the "do-forms" editor for the new form's id.
        Form form = API.Forms.Create(model);
        req.AddEditResponse("do-forms", form.Id);
        return true;
    }

    /// <summary>
    /// Creates input fields for ths view.
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
    {
        // The create form's fields come from the Form model.
        return Form.Model.GetCreateInput();
    }
}

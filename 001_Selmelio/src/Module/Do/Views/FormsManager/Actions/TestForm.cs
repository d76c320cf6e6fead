using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Do.Views.FormsManager.Actions;

/// <summary>
/// The default actions used in the Forms Manager Action
/// </summary>
public partial class TestForm : PluginViewAction
{
    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string ACTION = "TestForm";

    /// <summary>
    /// The label of this action.
    /// </summary>
    public new const string LABEL = "Test";
    private API API => WEBSITE.DoAPI();

    /// <summary>
    /// Instantiated automatically.
    /// </summary>
    /// <param name="view"></param>
    public TestForm(PluginView view) : base(view)
    {
        ContainsInput = true;
        // Not a toolbar button; the Forms tab shows it per row via its type.
        IsButton = false;
        Icon = "rss";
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
        // The form comes from the request Id, the row clicked, rather than the instance AppId.
        if (!API.Forms.Get(req.Request.Id, out Form form))
        { req.SetErrorMessage("Form not found"); return false; }

        return true;
    }

    /// <summary>
    /// Creates input fields for ths view.
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
    {
        // Null signals a missing form once the error message is set.
        if (!API.Forms.Get(req.Request.Id, out Form form))
        {
            req.SetErrorMessage("Form not found");
            return null;
        }

        return form.ToInput();
    }
}

using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Do.Views.FormManager.Actions;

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
    private API API => this.WEBSITE.DoAPI();

    /// <summary>
    /// Instantiated automatically.
    /// </summary>
    /// <param name="view"></param>
    public TestForm(PluginView view) : base(view)
    {
        this.ContainsInput = true;
        this.IsButton = true;
        this.Icon = "rss";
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
        // Only checks that the form exists; nothing is saved.
        if (!API.Forms.Get(req.AppId, out Form form))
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
        // Returns null after setting the error when the AppId matches no form.
        if (!API.Forms.Get(req.AppId, out Form form))
        {
            req.SetErrorMessage("Form not found");
            return null;
        }

        // Shows the form's own input so its appearance can be checked.
        return form.ToInput();
    }
}

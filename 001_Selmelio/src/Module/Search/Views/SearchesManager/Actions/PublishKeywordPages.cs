/*
 * Adds an admin button that, after the user confirms in a form, publishes keyword pages through
 * the search API and reports completion with a toast.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.Search.Views.SearchesManager.Actions;

public class PublishKeywordPages : PluginViewAction
{
    public const string ACTION = nameof(PublishKeywordPages);

    public PublishKeywordPages(PluginView view) : base(view)
    {
        Icon = "level-up";
        // Marks the action as taking input, which Input below supplies as a confirmation form.
        ContainsInput = true;
        IsButton = true;
    }

    public API API => WEBSITE.SearchAPI();

    public override string Name => ACTION;
    public override string Label => "Publish Keyword Pages";

    public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;

    /// <summary>
    /// Runs the publish synchronously and sends its log output to the logger's Important method.
    /// The toast is added only after Publish returns, and the method then returns true.
    /// </summary>
    private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
    {
        var logger = WEBSITE.SERVICE.GetLogger(this);

        API.Keywords.Publish(logger.Important);
        req.AddToastResponse("The keyword publishing is complete.");

        return true;
    }

    public override Input Input(InstanceRequest<ArgyleFoxRequest> req)
    {
        var input = new Input
        {
            Title = Label,
            Type = Selmelio.Module.Do.Input.Types.Form
        };

        input.AddConfirmation("Are you sure you wish to publish these pages?", "sure");

        return input;
    }
}

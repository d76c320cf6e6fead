/*
 * A visible system button that hard-refreshes the view instance and always reports success.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public class Refresh<TRequest> : InternalAction<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string ACTION = "refresh";
    public Refresh(View<TRequest> view) : base(view)
    {
        IsButton = true;
        RefreshAfter = true;
        // The icon reuses the string "refresh" from ACTION, so changing the action name also
        // changes the icon.
        Icon = ACTION;
        IsSystem = true;
    }


    public override string Name => ACTION;
    public override string Label => "Refresh";

    public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;

    private bool OnRequest(InstanceRequest<TRequest> req)
    {
        req.Instance.HardRefresh();
        return true;
    }

}

/*
 * A system action that hard-refreshes the single tab named by the "name" query value. When no tab
 * matches, it fails with a message that echoes the name. It does not configure the instance first,
 * so a tab that is not yet registered is reported as not found.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public class TabRefresh<TRequest> : InternalAction<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string ACTION = "tab-refresh";
    public TabRefresh(View<TRequest> view) : base(view)
    {
        IsButton = false;
        RefreshAfter = false;
        IsSystem = true;
    }


    public override string Name => ACTION;
    public override string Label => "";

    public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;

    private bool OnRequest(InstanceRequest<TRequest> req)
    {
        if(!req.Instance.Tabs.Get(req.Request.Q("name"), out Tab<TRequest>? tab))
        {
            req.SetErrorMessage("That tab could not be found. name=" + req.Request.Q("name"));
            return false;
        }
        tab.HardRefresh();
        return true;
    }
}

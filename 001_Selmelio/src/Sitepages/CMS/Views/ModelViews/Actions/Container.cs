/*
 * A system action named "container" that asks the view instance to build its container from the
 * current request. It stores the result under the request's "data" key and reports success.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public class Container<TRequest> : InternalAction<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string ACTION = "container";
    public Container(View<TRequest> view) : base(view)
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
        // The same request object is both the input to Container and the place the result is
        // written.
        req.Request["data"] = req.Instance.Container(req.Request);
        return true;
    }

}

/*
 * A system action named "input" that fetches the input definition of another action on the same
 * view, chosen by the "appaction" query value, and puts it under the response's "data" key. An
 * unknown name fails with a message.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/// <summary>
/// This gets the input for the relevant action.
/// </summary>
public class Input<TRequest> : ActionAsync<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public Input(View<TRequest> view) : base(view)
    {
        IsButton = false;
        RefreshAfter = false;
        IsSystem = true;
        ContainsInput = false;
        // No success toast, since this only fetches data for another action.
        IsSuccessfulToastEnabled = false;
        SetName("input");
    }


    public override string Label => "";
    protected async override Task<AsyncResult> Invoke(InstanceRequest<TRequest> req)
    {
        string name = req.QueryString.Get("appaction");
        if(!View.GetAction(name,out Action<TRequest>? action))
        {
            return new AsyncResult($"The action [{name}] was not found");
        }
        // Actions that declare no input succeed and leave "data" unset.
        if(!action.ContainsInput)
        {
            return AsyncResult.Success;
        }
        AsyncResult<Input> t = await action.GetInput(req);
        if(!t)
        {
            // A failed GetInput result is passed straight back with its own message.
            return t;
        }
        req.Request["data"] = t.Data;
        return AsyncResult.Success;
        
            
    }
}

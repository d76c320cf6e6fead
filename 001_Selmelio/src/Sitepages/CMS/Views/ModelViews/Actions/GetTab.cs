/*
 * A system action that finds a tab on the view instance by the posted "name" and writes that tab's
 * values into the response, along with the tab's runtime type name. It configures the instance
 * only when the tab is not already registered. A tab that is still missing becomes an error that
 * names it.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/// <summary>
/// Configures the tab so that we can then update stuff.
/// </summary>
public class GetTab<TRequest> : InternalActionAsync<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string ACTION = "tab";
    public GetTab(View<TRequest> view) : base(view)
    {
        IsButton = false;
        RefreshAfter = false;
        IsSystem = true;
    }


    public override string Name => ACTION;
    public override string Label => "";

    protected async override Task<AsyncResult> Invoke(InstanceRequest<TRequest> req)
    {
        string name = req.Post.Get("name");
        AsyncResult<Tab<TRequest>> t = await TabGetter(req,name);
        // A failed lookup carries an empty message, so the named message is set here before the
        // failed result is returned.
        if(!t)
        {
            req.SetErrorMessage("The tab [" + name + "] could not be found.");
            return t; // error message is set..
        }

        // The tab writes its own values onto the request before "tabType" is added alongside them.
        t.Data.To(req.Request);

        // allow client side to approp[riatebly process the response.
        req.Request["tabType"] = t.Data.GetType().FullName;

        return AsyncResult.Success;

    }

    /// <summary>
    /// Registered tabs are checked first, so ConfigureIfNecessary only runs on a miss, followed by
    /// a second lookup. Only when both lookups miss is a failed result returned.
    /// </summary>
    private async Task<AsyncResult<Tab<TRequest>>> TabGetter(InstanceRequest<TRequest> req, string name)
    {
        if(req.Instance.Tabs.Get(name,out Tab<TRequest> Tab))
        {
            return new AsyncResult<Tab<TRequest>>(Tab);
        }
        await req.Instance.ConfigureIfNecessary();
        if(!req.Instance.Tabs.Get(name,out Tab))
        {
            return new AsyncResult<Tab<TRequest>>(string.Empty);
        }
        return new AsyncResult<Tab<TRequest>>(Tab);
    }
}

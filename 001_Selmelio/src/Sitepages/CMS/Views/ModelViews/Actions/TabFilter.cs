using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Linq;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/// <summary>
/// Configures the tab so that we can then update stuff.
/// </summary>
public class TabFilter<TRequest> : ActionAsync<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string ACTION = "tab-filter";
    public TabFilter(View<TRequest> view) : base(view)
    {
        Icon = "filter";
        IsButton = false;
        RefreshAfter = false;
        IsSystem = true;
        ContainsInput = true;
        IsSuccessfulToastEnabled = false;
        // Named with a fixed string instead of the type-based name, so clients can call it as
        // "tab-filter".
        SetName(ACTION);
    }

    public override string Label => "";

    /// <summary>
    /// Both GetInput and Invoke resolve the table the same way, so the filter form and the filter
    /// submit always act on the same first table of the tab.
    /// </summary>
    public async override Task<AsyncResult<Input>> GetInput(InstanceRequest<TRequest> req)
    {
        AsyncResult<iTable<TRequest>> t = await GetTable(req);
        if(!t)
        {
            return new AsyncResult<Input>(t.ErrorMessage);
        } else
        {
            return await t.Data.GetFiltersInput(req);
        }

    }

    private async Task<AsyncResult<iTable<TRequest>>> GetTable(InstanceRequest<TRequest> req)
    {

        string tabName = req.QueryString.Get("tabname");

        // The instance must be configured before the lookup, or the tab may not exist yet.
        await req.Instance.ConfigureIfNecessary();
        if (!req.Instance.Tabs.Get(tabName, out Tab<TRequest> tab))
        {
            // A missing or empty "tabname" ends up here with the name echoed in the message.
            return new AsyncResult<iTable<TRequest>>($"Tab not found. tabname=={tabName}...");
        }
        // configure it first so we get configured tables...
        // ie we need a table to configure. but it mightnt be set until we tab.configure()...
        tab.EnsureConfigured();

        // this might be merged tab where we don't have tables set yet.
        iTable<TRequest>? table = tab.Tables.FirstOrDefault();
        if (table == null)
        {
            return new AsyncResult<iTable<TRequest>>($"No table found within tab.  tabname={tabName}");
        }
        return new AsyncResult<iTable<TRequest>>(table);
    }

    protected override async Task<AsyncResult> Invoke(InstanceRequest<TRequest> req)
    {
        AsyncResult<iTable<TRequest>> t = await GetTable(req);
        if(!t)
        {
            return new AsyncResult(t.ErrorMessage);
        }
        // The filtering itself is left to the table; any failure it returns goes back unchanged.
        return await t.Data.OnFilters(req);
        
    }
}

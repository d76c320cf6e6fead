/*
 * Renders on/off toggle links for table rows and handles clicks on them. GetToggleButton and
 * ToHtml build the link, choosing toggle-on with checked=true or toggle-off with checked=false
 * from the item's state. OnRequest finds the tab named by the "tab" query value, ensures the tab
 * is configured, and hands the request to the first table in it to perform the toggle. The
 * response's "data" reports whether the toggle succeeded.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/// <summary>
/// Configures the tab so that we can then update stuff.
/// </summary>
public class Toggle<TRequest> : InternalAction<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string ToggleButtonTemplate = "<a class=\"button\" data-toggle-button data-spid=\"{SPID}\" data-id=\"{ID}\" data-checked=\"{CHECKED}\" data-vars=\"{VARS}\"><i class=\"fa fa-{ICON}\"></i></a>";
    public const string ACTION = "toggle";

    /// <summary>
    /// The vars become data-vars as key=value pairs joined by "&amp;", with each value passed
    /// through Escape: a→1 and b→2 give "a=1&amp;b=2" when Escape leaves the values unchanged. Null
    /// vars leave the attribute empty.
    /// </summary>
    public static string GetToggleButton(string spid, int id, bool isChecked, Dictionary<string, string>? vars)
    {
        string t = ToggleButtonTemplate.ReplacePlaceholder("spid", spid).ReplacePlaceholder("id", id.ToString());
        if (isChecked)
        {
            t = t.ReplacePlaceholder("icon", "toggle-on").ReplacePlaceholder("checked", "true");
        }
        else
        {
            t = t.ReplacePlaceholder("icon", "toggle-off").ReplacePlaceholder("checked","false");
        }
        if (vars == null)
        {
            t = t.ReplacePlaceholder("vars", string.Empty);
        }
        else
        {
            t = t.ReplacePlaceholder("vars", vars.Select(p => p.Key + "=" + p.Value.Escape()).Join("&"));
        }
        return t;
    }


    public Toggle(View<TRequest> view) : base(view)
    {
        // Only the default icon is set here; the on or off state is chosen per row when rendering.
        Icon = "toggle-off";
        IsButton = false;
        // Uses the same template whose placeholders GetToggleButton fills.
        ButtonTemplate = ToggleButtonTemplate;
        RefreshAfter = false;
    }


    public override string Name => ACTION;
    public override string Label => "Toggle";

    public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;

    private bool OnRequest(InstanceRequest<TRequest> request)
    {
        // "data" is set to false up front, so every early return below reports false to the
        // client.
        request.Request["data"] = false;
        string tabName = request.Q("tab");
        // No ConfigureIfNecessary call precedes this lookup, so only tabs already registered on
        // the instance are found.
        if(!request.Instance.Tabs.Get(tabName, out Tab<TRequest> tab))
        {
            request.SetErrorMessage("Tab not found. tabname=" + tabName);
            return false;
        }
        // configure it first so we get configured tables...
        // ie we need a table to configure. but it mightnt be set until we tab.configure()...
        tab.EnsureConfigured();

        // this might be merged tab where we don't have tables set yet.
        iTable<TRequest>? table = tab.Tables.FirstOrDefault();
        if (table == null)
        {
            request.SetErrorMessage("No table found within tab.  tabname=" + tabName);
            return false;
        }

        // The table performs the toggle and supplies the failure message; "data" turns true only
        // after it succeeds.
        if(!table.Toggle(request,out string errorMessage))
        {
            request.SetErrorMessage(errorMessage);
            return false;
        }
        request.Request["data"] = true;

        return true;
    }

    /// <summary>
    /// With no ToggleStatusHandler the column renders nothing. Otherwise the handler's result for
    /// the item picks the checked value and icon, while id, name and spid come from the column's
    /// item configuration, and vars is always empty.
    /// </summary>
    public static string ToHtml<T>(Column<TRequest, T> column, T item)
        where T : class 
    {
        if(column.ToggleStatusHandler == null)
        {
            return string.Empty;
        }
        string chk = "false";
        string icon = "toggle-off";
        if(column.ToggleStatusHandler(item))
        {
            chk = "true";
            icon = "toggle-on";
        }
       
        // Fills the column's NonValueTemplate rather than ToggleButtonTemplate, so the markup
        // depends on how the column was set up.
        return column.NonValueTemplate.ReplacePlaceholders(new Dictionary<string, string>()
       {   { "id", column.ItemConfiguration.GetId(item) },
                    { "name", column.ItemConfiguration.GetName(item) },
                        { "spid", column.ItemConfiguration.GetSpid(item) },
            { "checked",chk },
            { "icon", icon },
            { "vars", string.Empty}
       });
    }
}

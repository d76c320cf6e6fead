using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/// <summary>
/// Configures the tab so that we can then update stuff.
/// </summary>
public class TextInput<TRequest> : InternalAction<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string Template = "<input type=\"text\" data-text-input data-spid=\"{SPID}\" data-id=\"{ID}\" data-vars=\"{VARS}\" value=\"{VALUE}\" placeholder=\"{PLACEHOLDER}\" />";
    public const string ACTION = "text-input";

    /// <summary>
    /// Example: vars {a:"x y"} becomes data-vars="a=" plus the escaped "x y"; only values are
    /// escaped, keys go in as they are, and pairs are joined with "&amp;".
    /// </summary>
    public static string GetTextInput(string spid, int id, string value, string placeHolder, Dictionary<string, string>? vars)
    {
        // The value and placeholder are HTML-encoded before being put inside the HTML
        // attributes.
        string t = Template.ReplacePlaceholder("spid", spid).ReplacePlaceholder("id", id.ToString()).ReplacePlaceholder("value", System.Net.WebUtility.HtmlEncode(value)).ReplacePlaceholder("placeholder", System.Net.WebUtility.HtmlEncode(placeHolder));
        if (vars == null)
        {
            t = t.ReplacePlaceholder("vars", string.Empty);
        } else
        {
            t = t.ReplacePlaceholder("vars", vars.Select(p => p.Key + "=" + p.Value.Escape()).Join("&"));
        }
        return t;
    }


    public TextInput(View<TRequest> view) : base(view)
    {
        Icon = "i-cursor";
        IsButton = false;
        ButtonTemplate = Template;
        RefreshAfter = false;
    }


    public override string Name => ACTION;
    public override string Label => "Input";

    public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;

    /// <summary>
    /// "data" starts as false so the client sees false whenever an early return fails.
    /// </summary>
    private bool OnRequest(InstanceRequest<TRequest> request)
    {
        request.Request["data"] = false;
        string tabName = request.Q("tab");
        if (!request.Instance.Tabs.Get(tabName, out Tab<TRequest> tab))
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

        // The update result is also returned in "data" so the client can tell whether the value
        // was saved.
        bool result = table.Update(request);
        request.Request["data"] = result;
        return result;
    }

    /// <summary>
    /// Fills the column's own template, not Template; "vars" is always empty here, so row values
    /// carry no extra variables.
    /// </summary>
    public static string ToHtml<T>(Column<TRequest, T> column, T item)
        where T : class, iItem
    {
        return column.NonValueTemplate.ReplacePlaceholders(new Dictionary<string, string>()
       {   { "id", item.Id.ToString() },
                    { "name", item.Name },
                        { "spid", item.GetSpid() },
            { "vars", string.Empty }
       });
    }
}

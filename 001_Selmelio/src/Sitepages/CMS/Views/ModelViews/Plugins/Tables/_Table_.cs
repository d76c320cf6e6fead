/*
 * Contracts for a table plugin. A column describes one field through a reflected PropertyInfo,
 * before and after text, a class string and an action taking the request. A row pairs an item with
 * string identifiers. The table extends iPlugin with search, paging, toggling, updating, sorting,
 * previews, removal, resource path lists and asynchronous filter input and handling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module;
using Selmelio.Module.Do;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

public interface iColumn<TRequest>
    where TRequest: class, iWebsiteRequest
{
    string Name { get; }
    string Label { get; }
    PropertyInfo PropertyInfo { get; }
    string Before { get; }
    string After { get; }
    bool IsValue { get; }
    string Class { get; }
    string NonValueTemplate { get; }
    Action<TRequest> Action { get; }
}

public interface iRow<T>
    where T: class
{
    T Item { get; }
    string Id { get; }
    string Spid { get; }
    string Name { get; }
    string TabName { get; }
}
public interface iTable<TRequest> : iPlugin<TRequest>
    where TRequest: class, iWebsiteRequest
{
    Tab<TRequest> Tab { get; }

    ConsoleLogger Logger { get; }
    SearchResult Search(TRequest req);
    string Page(TRequest req);
    /// <summary>
    /// Reports its outcome as a bool and passes any error text out through errorMessage.
    /// </summary>
    bool Toggle(InstanceRequest<TRequest> req,  out string errorMessage);
    bool Update(InstanceRequest<TRequest> req);
    bool Sort(InstanceRequest<TRequest> req);
    Dictionary<string, string> Attributes {get;}

    /// <summary>
    /// Looks up by integer id and hands both the preview and error text out through out parameters.
    /// </summary>
    bool GetPreview(int id, out Preview preview, out string errorMessage);
    void Remove(int id);
    string[] JavascriptResourcePaths();

    string[] CssResourcePaths();
    /// <summary>
    /// Asynchronous pair: GetFiltersInput wraps an Input in AsyncResult, while OnFilters returns
    /// the non-generic AsyncResult.
    /// </summary>
    Task<AsyncResult<Input>> GetFiltersInput(InstanceRequest<TRequest> req);
    Task<AsyncResult> OnFilters(InstanceRequest<TRequest> req);
}

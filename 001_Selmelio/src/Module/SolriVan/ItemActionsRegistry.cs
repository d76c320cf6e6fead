/*
 * Collects the site's global actions and serves the requests that list, prepare and run them.
 * GlobalActions finds every plugin type derived from GlobalAction, creates one instance of each
 * and keys it by the action's Key. A second dictionary, built from the first, groups actions by
 * the hashed full name of the item type they act on. GetMenu, GetInput and Invoke read keys from
 * the query string, look up the matching actions and either write buttons or Input into
 * req["data"] or call the action's Execute. PluginViewGlobalAction wraps one GlobalAction<T> so it
 * renders as a plugin view button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Module.Pages3.Content;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

public class ItemActionsRegistry
{
  public ItemActionsRegistry(SolriVan api)
  {
    API       = api;
  }
  private SolriVan API { get; }
  /// <summary>
  /// Resolved through API on each read, so the registry always uses the website that API currently
  /// holds.
  /// </summary>
  private iWebsite WEBSITE => API.WEBSITE;


  private Lazy<Dictionary<string, Type>> _ByItemType { get; }
  private Dictionary<string, Type> ByItemType => _ByItemType.Value;

}

public class PluginViewGlobalAction<T> : PluginViewActionAsync where T : class
{
  private           GlobalAction<T> Action { get; }
  public PluginViewGlobalAction(PluginViewInstance<T> instance, GlobalAction<T> action) : base(instance.View)
  {
    Action            = action;
    ContainsInput     = Action.ContainsInput;
    Icon              = Action.Icon;
    IsButton          = true;
  }
  public override string? Label => Action.Label;
  /// <summary>
  /// Both overrides only return failure results. The button from ToButton carries the action key
  /// and item id, and those are what the key lookup in GlobalActions uses to reach the action's own
  /// GetInput and Execute.
  /// </summary>
  public override Task<AsyncResult<Input>> GetInput(Sitepages.CMS.Views.ModelViews.InstanceRequest<SolriVanRequest> req) => Task.FromResult(new AsyncResult<Input>("could not get input because should not get to this point"));
  protected override Task<AsyncResult> Invoke(Sitepages.CMS.Views.ModelViews.InstanceRequest<SolriVanRequest> req) => Task.FromResult(new AsyncResult("could not invoke because should not get to this point"));
  public override Button ToButton(Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest> instance)
  {
    // The instance's AppId becomes the data-global-action-item-id attribute, which is the id that
    // GetMenu and GlobalAction<T>.GetItem later read back.
    return Action.ToButton(instance.AppId).AddClass("button");
  }
}


public class GlobalActions
{
  public GlobalActions(SolriVan api)
  {
    API           = api;
    // Both dictionaries are built on first access. Building AllByItemType reads All, so any
    // grouping also triggers plugin discovery.
    _All          = this.GetLazy(AllGetter);
    _AllByItemType = this.GetLazy(AllByItemTypeGetter);

  }
  private SolriVan API { get; }
  private iWebsite WEBSITE => API.WEBSITE;

  private Lazy<Dictionary<string, GlobalAction>> _All { get; }
  private Dictionary<string, GlobalAction> All => _All.Value;
  private Dictionary<string, GlobalAction> AllGetter()
  {
    var cache = new Dictionary<string, GlobalAction>();

    var types  = WEBSITE.Plugins.TypesFor<GlobalAction>();

    // Types marked ManualStart, directly or through inheritance, are skipped. Each remaining type
    // needs a constructor that takes the website. A type that fails to construct or cast is logged
    // and skipped, so the other actions still load.
    foreach (var type in types.Where(i => i.IsDefined(typeof(ManualStartAttribute), true) == false))
    {
      try
      {
        if (Activator.CreateInstance(type, WEBSITE) is not GlobalAction item)
        {
          ConsoleLogger.Important(WEBSITE, GetType(), $"Error activating {type.FullName} because it wouldn't cast");
          continue;
        }
        // Key is the MD5 of the full type name, so two entries collide only for the same type; a
        // later one overwrites an earlier one.
        cache[item.Key] = item;
      }
      catch (Exception ex)
      {
        ConsoleLogger.Important(WEBSITE, GetType(), $"Error activating {type.FullName} because {ex.Message}");
      }
    }
    return cache;
  }

  public AsyncResult Add(GlobalAction action)
  {
    // Unlike discovery, Add rejects a duplicate key. It changes only All, so an action added after
    // AllByItemType has been built does not show up in item menus.
    if(All.ContainsKey(action.Key)) return new AsyncResult($"[{action.Key}] failed to add GlobalAction because another one with that key already exists");
    All[action.Key] = action;
    return AsyncResult.Success;
  }


  private Lazy<Dictionary<string, List<GlobalAction>>> _AllByItemType { get; }
  private Dictionary<string, List<GlobalAction>> AllByItemType => _AllByItemType.Value;
  private Dictionary<string, List<GlobalAction>> AllByItemTypeGetter()
  {
    var cache = new Dictionary<string, List<GlobalAction>>();
    foreach (var action in All.Values)
    {
      var type = action.GetItemType();
      // Actions without an item type (the non-generic base returns null) and actions typed on an
      // interface are left out of every group.
      if (type == null || type.IsInterface) continue;
      string key = type.FullName.ToMD5();
      if (cache.TryGetValue(key, out var list) == false)
      {
        list        = new List<GlobalAction>();
        cache[key]  = list;
      }
      list.Add(action);
    }
    return cache;
  }

  private AsyncResult<GlobalAction> GetAction(SolriVanRequest req)
  {
    var key = req.QueryString.Get("solrivanglobalaction");
    if(key.IsEmpty()) return new AsyncResult<GlobalAction>("no globalactionkey");
    if(All.TryGetValue(key, out var action) == false) return new AsyncResult<GlobalAction>($"global action [{key}] not found");
    return new AsyncResult<GlobalAction>(action);
  }

  public GlobalAction<T>[] AllForItem<T>() where T : class
  {
    var list = new List<GlobalAction<T>>();
    if(AllByItemType.TryGetValue(typeof(T).FullName.ToMD5(), out var globalActions))
    {
      foreach (var action in globalActions)
      {
        // The group key is only a hash of the type name, so each entry is checked again against
        // GlobalAction<T> before it is returned.
        if (action is not GlobalAction<T> a) continue;
        list.Add(a);
      }
    }

    // Lower weight comes first, then label order. For example, weights and labels 100 Delete, 50
    // Upload, 100 Archive come out as Upload, Archive, Delete.
    return list.OrderBy(i => i.ListOrderWeight).ThenBy(i => i.Label).ToArray();
  }

  private GlobalAction[] AllForItem(string typeKey)
  {
    var list = new List<GlobalAction>();
    if(AllByItemType.TryGetValue(typeKey, out var globalActions))
    {
      foreach (var actionentry in globalActions)
      {
        list.Add(actionentry);
      }
    }
    return list.OrderBy(i => i.ListOrderWeight).ThenBy(i => i.Label).ToArray();
  }

  public void GetMenu(SolriVanRequest req)
  {
    var list = new List<Button>();
    
    // The value is the hashed item type name that ToMenuHtml puts in data-solrivan-global-menu. An
    // unknown hash gives an empty button list, not an error.
    var typeKey = req.QueryString.Get("solrivanglobalmenu");
    if(typeKey.IsEmpty())
    {
      req.SetErrorMessage("no solrivanglobalmenu key provided");
      return;
    }

    var itemId = req.QueryString.Get<int>("globalactionitemid");
    
    foreach (var action in AllForItem(typeKey))
    {
      list.Add(action.ToButton(itemId));
    }
    
    // Each button carries the same item id, so whichever action the user picks from the menu acts
    // on this item.
    req["data"] = list.ToArray();
  }

  public async Task<AsyncResult> GetInput(SolriVanRequest req)
  {
    var getActionResult = GetAction(req);
    if(!getActionResult) return getActionResult;
    var inputReply = await getActionResult.Data.GetInput(req);
    if(!inputReply) return inputReply;
    // req["data"] is set only when the action produced an input. On any failure the error result
    // comes back and data is left unset.
    req["data"] = inputReply.Data;
    return inputReply;
  }

  public async Task<AsyncResult> Invoke(SolriVanRequest req)
  {
    var getActionResult = GetAction(req);
    if(!getActionResult) return getActionResult;
    // Execute handles the input-collection state, error messages and the success toast, so its
    // result is passed on unchanged.
    var result = await getActionResult.Data.Execute(req);
    return result;
  }

}

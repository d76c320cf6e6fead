/*
 * Registry of realtime data handlers for a website. Handler types are found once, lazily, among
 * the website plugins' types that derive from RealtimeDataHandler, and are indexed by name.
 * Instances are cached per type name and item id in a concurrent dictionary. The string lookup
 * serves requests that name a handler, and the generic one serves tabs that know the type.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Collections.Concurrent;

namespace Selmelio.Module.ChartJs
{
  public class RealtimeDataHandlers
  {
    private API API { get; }
    private iWebsite WEBSITE => API.WEBSITE;
    private ConcurrentDictionary<string, RealtimeDataHandler> All { get; } = new ConcurrentDictionary<string, RealtimeDataHandler>();
    public RealtimeDataHandlers(API api)
    {
      API = api;
      _Types = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, Type>>(TypesGetter);
    }

    private Lazy<ConcurrentDictionary<string, Type>> _Types { get; }
    private ConcurrentDictionary<string, Type> Types => _Types.Value;
    private ConcurrentDictionary<string, Type> TypesGetter()
    {
      var dictionary = new ConcurrentDictionary<string, Type>();

      foreach (var found in WEBSITE.Plugins.TypesFor<RealtimeDataHandler>())
        dictionary.TryAdd(GetName(found), found);

      return dictionary;
    }
    /// <summary>
    /// Registry keys and hook names use the type's full name passed through DoReplace for "+" and
    /// ".".
    /// </summary>
    internal static string GetName(Type type) => type.FullName.DoReplace("+", ".");

    /// <summary>
    /// Type name and item id are joined directly: "Ns.Handler" with item 5 gives "Ns.Handler5".
    /// </summary>
    string GetKey(string typeName, int itemId) => typeName + itemId.ToString();
    public bool GetOrCreate(string typeName, int itemId, out RealtimeDataHandler? handler)
    {
      var key = GetKey(typeName, itemId);
      if (All.TryGetValue(key, out handler))
        return true;

      if (!Types.TryGetValue(typeName, out var handlerType))
      {
        ConsoleLogger.Important(WEBSITE, GetType(), "Could not find type: " + typeName);
        handler = null;
        return false;
      }

      // The handler type must have a constructor taking the website and an item id. That
      // constructor registers the new instance through Add under this same key, so the TryAdd
      // below keeps that same instance.
      handler = Activator.CreateInstance(handlerType, WEBSITE, itemId) as RealtimeDataHandler;
      if (handler is null)
      {
        ConsoleLogger.Important(WEBSITE, GetType(), "Could not create instance of " + typeName);
        return false;
      }


      All.TryAdd(key, handler);
      return true;
    }
    internal void Add(RealtimeDataHandler handler)
    {
      All.TryAdd(GetKey(handler.Name, handler.ItemId), handler);
    }
    public bool GetOrCreate<T>(int itemId, out T? handler) where T : RealtimeDataHandler
    {

      var type = typeof(T);
      var typeName = GetName(type);
      var key = GetKey(typeName, itemId);
      // Checks the cache first, then falls back to the string lookup, which can create the
      // instance; either result must cast to T or the call logs and returns false.
      if (All.TryGetValue(key, out var base1))
      {
        handler = base1 as T;
        if (handler is not null)
          return true;
      }

      if (GetOrCreate(typeName, itemId, out var base2))
      {
        handler = base2 as T;
        if (handler is not null)
          return true;
      }

      ConsoleLogger.Important(WEBSITE, GetType(), "Could not get DataHandler of type " + typeName);
      handler = null;
      return false;
    }
  }
}

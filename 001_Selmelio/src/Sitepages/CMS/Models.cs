/*
 * Holds a registry, shared across the process, that maps model types to their collections. There
 * are two maps: OfItems holds collections registered as iOfItems, and All holds every registered
 * collection as a ModelCollection; the iOfItems overload of Set writes to both. Registration uses
 * TryAdd, so the first collection set for a type is kept and later ones are ignored. Lookups
 * return false or null for unregistered types, and Refresh and Subscribe then do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS;

public static class Models
{
    public static ConcurrentDictionary<Type, iOfItems> OfItems { get; } = new();
    public static ConcurrentDictionary<Type, ModelCollection> All { get; } = new();
    /// <summary>
    /// OfItems is written before the cast, so if items is not a ModelCollection the cast throws
    /// while the OfItems entry stays in place.
    /// </summary>
    public static void Set(Type type, iOfItems items)
    {
        OfItems.TryAdd(type, items);
        All.TryAdd(type, (ModelCollection)items);
    }
    public static void Set(Type type, ModelCollection items)
    {
        All.TryAdd(type, items);
    }

    public static bool Get<T>(out ModelCollection collection) where T : Selmelio.Database.Collections.OfItem => Get(typeof(T), out collection);

    public static ModelCollection Get<T>() where T : class, iItem => Get(typeof(T));

    /// <summary>
    /// Looks only in OfItems and returns false both when the type is absent and when the stored
    /// collection is not an OfItems&lt;T&gt; for exactly this T.
    /// </summary>
    public static bool GetCollection<T>(out OfItems<T> collection) where T : Selmelio.Database.Collections.OfItem
    {
        if (!OfItems.TryGetValue(typeof(T), out var value))
        {
            collection = null;
            return false;
        }

        collection = value as OfItems<T>;
        return collection != null;
    }

    /// <summary>
    /// Returns false when no typed collection is registered or when the collection's CreateInstance
    /// gives null.
    /// </summary>
    public static bool CreateInstance<T>(DatastoreItem datastoreItem, out T instance) where T : Selmelio.Database.Collections.OfItem
    {
        if (!Models.GetCollection<T>(out var collection))
        {
            instance = default(T);
            return false;
        }

        instance = collection.CreateInstance(datastoreItem);
        return instance != null;
    }

    public static bool Get(Type type, out ModelCollection collection)
    {
        return All.TryGetValue(type, out collection);
    }

    /// <summary>
    /// Unlike the out overload, this returns null for an unregistered type.
    /// </summary>
    public static ModelCollection Get(Type type)
    {
        if (All.TryGetValue(type, out var collection))
        {
            return collection;
        }

        return null;
    }

    public static void Refresh<T>() where T : Selmelio.Database.Collections.OfItem
    {
        if (Models.Get<T>(out var models))
        {
            models.Refresh();
        }
    }

    public static void Subscribe<T>(Action action) where T : Selmelio.Database.Collections.OfItem
    {
        if (Get<T>(out var models))
        {
            models.Subscribe(action);
        }
    }

    /// <summary>
    /// A collection registered only as a ModelCollection that does not implement iOfItems&lt;T&gt;
    /// silently drops the callback.
    /// </summary>
    public static void Subscribe<T>(OfItemOnCrud<T> callback) where T : Selmelio.Database.Collections.OfItem
    {
        if (Models.Get<T>(out var models))
        {
            (models as iOfItems<T>)?.Subscribe(callback);
        }
    }


    public static ConcurrentDictionary<string, iOfItems> ByDatastore { get; } = new();

    public static bool IsRefreshEnabled { get; set; } = true;
    public static bool IsCreateLockerEnabled { get; set; } = true;
}

/*
 * Binds typed item collections to a website datastore. OfItems<T> builds its items lazily from
 * datastore records through CreateInstance and mirrors creates and deletes made elsewhere on the
 * same datastore. Its own creates and deletes go to the datastore first, and only then update the
 * in-memory set and lookups. OfItems<T, TModel> turns typed models into create or update
 * dictionaries and runs the model's hooks. Each collection registers itself in Models by item type
 * and datastore name, and hooks its callbacks into the datastore when that is first resolved.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Database.Collections;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS 
{
	[JsonObject(ItemIsReference=true, ItemReferenceLoopHandling=ReferenceLoopHandling.Ignore)]
	public abstract class OfItems<
    												T,
    												TModel>
		: OfItems<T>
        , iOfItems<T, TModel>
      , iOfItems<T>
		where T : OfItem
		where TModel : OfItemModel<T>
	{
		public OfItems(iWebsite application, string datastoreName) : base(application, datastoreName) { }
    public OfItems(WebsiteDatabase websiteDatabase, string datastoreName) : base(websiteDatabase, datastoreName) { }
    public OfItems(WebsiteDatabase websiteDatabase, string datastoreName, string idField) : base(websiteDatabase, datastoreName, idField) { }

    public virtual Task<AsyncResult<T>> CreateAsync(TModel data)
    {
      return Task.FromResult(new AsyncResult<T>(Create(data)));
		}
    public virtual T Create(TModel model)
    {
      return Create(model, false);
    }

		public virtual T Create(TModel model, bool allowIdInsert)
    {
      // An empty creator dictionary gets a "name" entry set to an empty string, so the record is
      // created with at least one field.
      var dict = model.ToCreator();
      if (dict.Count == 0)
      {
        dict["name"] = string.Empty;
			}

      var item = base.Create(dict, allowIdInsert);
      // A failed datastore create returns null before the model's OnCreate hook runs.
      if (item == null) return null;
      if (model.CustomData != null) item.CustomData.Update(model.CustomData);
      model.OnCreate(item);

      return item;
		}

    /// <summary>
    /// Either argument being null fails with the same message. Custom data and the model's OnUpdate
    /// hook run even when the data update fails; only the return value reports that.
    /// </summary>
    public virtual bool Update(T item, TModel model, out string errorMessage)
    {
      if ((item == null) || (model == null))
      {
        errorMessage = "item is null";
        return false;
			}

      var dict = model.ToUpdater(item);
      var outcome = item.Data.Update(dict, out errorMessage);
      if (model.CustomData != null) item.CustomData.Update(model.CustomData);

      model.OnUpdate(item);
      Lookups.OnUpdate(item);

      return outcome;
		}

    /// <summary>
    /// Discards the error message and the result.
    /// </summary>
    public virtual void Update(T item, TModel model)
    {
      Update(item, model, out var errorMessage);
		}

    ConcurrentDictionary<int, T> iOfItems<T>.All => base.All;
    
    void iOfItems<T>.Subscribe(OfItemOnCrud<T> callback)
    {
      base.Subscribe(callback);
		}
    string iOfItems<T>.GenerateNewToken(string field)
    {
      return base.GenerateNewToken(field);
		}
  }

	[JsonObject(ItemIsReference=true, ItemReferenceLoopHandling=ReferenceLoopHandling.Ignore, MemberSerialization = MemberSerialization.OptIn)]
  public abstract class OfItems<
    												T
  											> 
  	: Selmelio.Database.Collections.OfItems<T>
  		, iOfItems
  		, ModelCollection
      , iOfItems<T>
  	where T : Selmelio.Database.Collections.OfItem
  {
    public abstract T CreateInstance(DatastoreItem datastoreItem);
    
  	public iWebsite WEBSITE { get; private set; }
  	private Lazy<Datastore> _Datastore {get;}
  	public virtual Datastore Datastore => _Datastore.Value;
	
    /// <summary>
    /// Uses the website's primary database.
    /// </summary>
    public OfItems(iWebsite application, string datastoreName) 
      : this(application.Databases.Primary, datastoreName) { }

		public OfItems(
      WebsiteDatabase db, 
      string datastoreName, 
      string idField) 
			: this(db, datastoreName)
		{
      SetIdField(idField);
		}

    /// <summary>
    /// The table name comes from the datastore that GetOrCreate returns for this name. The
    /// Datastore and logger are only resolved on first use.
    /// </summary>
    public OfItems(WebsiteDatabase db, string datastoreName) 
      : base(db.Database, GetTablename(db, datastoreName))
    {
      WebsiteDatabase = db;

      WEBSITE = db.WEBSITE;
      _Datastore = ApplicationExtensions.GetLazy(() => DatastoreFromSpid(db, datastoreName));
      _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));

      // Models.ByDatastore uses TryAdd, so the first collection registered for a datastore name
      // keeps that entry.
      Models.Set(typeof(T), this);
      Models.ByDatastore.TryAdd(datastoreName, this);

      // Update requests for this datastore are forwarded to OnUpdate with the item id.
      DatastoreItemUpdateRequest.Hooks
        .OnUpdate(datastoreName, i => OnUpdate(i.Id));

      // MinimalDatabaseFootPrint reads Datastore, so in this case the datastore is resolved inside
      // the constructor.
      if (db.IsMinimalFootPrint)
        MinimalDatabaseFootPrint();
		}

    protected void SetIdField(string idField)
    {
  		Table.IdField = idField;
		}

    protected WebsiteDatabase WebsiteDatabase {get;}

    private static string GetTablename(
      WebsiteDatabase db, 
      string spid)
    {
      return db.WEBSITE.Datastores
        .GetOrCreate(db, spid)
        .Table;
    }

    /// <summary>
    /// Runs on the first Datastore access. It registers this collection as a model and subscribes
    /// to creates and deletes made outside it.
    /// </summary>
    private Datastore DatastoreFromSpid(WebsiteDatabase db, string spid)
    {
      var item = WEBSITE.Datastores
                        .GetOrCreate(db, spid)
                        .AsOfItems();

      item.Models.Add(this);
      item.Items.OnExternalCreates.Add(OnExternalCreate);
      item.Items.OnExternalDeletes.Add(OnExternalDelete);

      return item;
    }

    /// <summary>
    /// Ignored until the items are loaded. A later load reads every datastore item, so the new one
    /// is included then.
    /// </summary>
    private void OnExternalCreate(DatastoreItem datastoreItem)
    {
      if (IsValueCreated == false) return;
      var item = CreateInstance(datastoreItem);
      All.TryAdd(item.Id, item);
      Lookups.OnCreate(item);
    }

    private void OnExternalDelete(int id)
    {
      if (IsValueCreated == false) return;
      if (All.TryRemove(id, out var item))
      {
        Lookups.OnDelete(item);
      }
    }

    public Cached<TLookup> AddLookup<TLookup>(Func<TLookup> getter)
    {
      return Lookups.AddCachedLookup(getter);
    }

    public bool CreateItemsSilently {get; set;}

    public virtual T Get(int id)
    {
      if ( Get(id, out var item) ) return item;
      return null;
    }

  	public virtual Task<AsyncResult<T>> GetAsync(int id)
    {
      if (Get(id, out var item) ) return Task.FromResult(new AsyncResult<T>(item));
      return Task.FromResult(new AsyncResult<T>($"[{id}] {typeof(T).Name} not found"));
  	}

  	public virtual Task<AsyncResult> DeleteAsync(T item)
    {
  		if (false == Delete(item, out var errorMessage)) return Task.FromResult(new AsyncResult(errorMessage));
  		return Task.FromResult(AsyncResult.Success);
  	}

    /// <summary>
    /// A cache miss for a positive id falls back to the datastore and adds the built instance. Ids
    /// of 0 or less are only found in the cache.
    /// </summary>
    public override bool Get(int id, out T item)
    {
      if (All.TryGetValue(id, out item)) return true;

      if (id > 0 && Datastore.Items.Get(id, out var dataStoreItem))
      {
        item = CreateInstance(dataStoreItem);
        if (item != null)
        {
          Add(item);
          return true;
				}
			}

      return false;
    }

    /// <summary>
    /// Loads every datastore item, skipping any for which CreateInstance returns null.
    /// </summary>
    public override ConcurrentDictionary<int, T> AllGetter()
    {
      var dict = new ConcurrentDictionary<int, T>();

      Datastore.Items.All()
        .Process(item => 
        {
          var instance = CreateInstance(item);
          if (instance != null) dict.TryAdd(item.Id, instance);
				});

      return dict;
    }

    public sealed override T CreateInstance(Selmelio.Database.Record data)
    {
      // The record's "id" field becomes the datastore item's id.
      return CreateInstance(new DatastoreItem(Datastore, data.Get<int>("id"), data));
    }

    /// <summary>
    /// The datastore write comes first, so on failure nothing is added and null is returned. On
    /// success the item is added, the lookups are told, and subscribers are notified in that order.
    /// </summary>
    public override T Create(Dictionary<string, string> record, bool allowIdInsert)
    {
      if (false == Datastore.Items.Create(record, allowIdInsert, out var dataStoreItem, out var errorMessage))
      {
        Logger.Important($"Error creating datastoreitem because {errorMessage}");
        return null;
      }

      var item = CreateInstance(dataStoreItem);
      Add(item);
      Lookups.OnCreate(item);

      NotifyOfCreate(item);

      return item;
    }

    /// <summary>
    /// Unlike the id overload, this calls OnDeleteAfter without checking IsValueCreated.
    /// </summary>
    public override bool Delete(T item, out string errorMessage)
    {
      if ( (Datastore.Items.Delete(item.Id, out errorMessage)) == false)
        return false;

      OnDeleteAfter(item.Id);
      return true;
    }

    internal bool Delete(int id, out string errorMessage)
    {
      if ( (Datastore.Items.Delete(id, out errorMessage)) == false)
        return false;

      if (IsValueCreated) OnDeleteAfter(id);
      return true;
    }

    void iOfItems.OnDelete(int id)
    {
      if (IsValueCreated) OnDeleteAfter(id);
    }

    /// <summary>
    /// An empty array succeeds with a null message and makes no datastore call. Otherwise one
    /// datastore call deletes all ids, and the lookups are told once for the whole batch.
    /// </summary>
    public override bool Delete(T[] items, out string errorMessage)
    {
      if (items.Any() == false)
      {
        errorMessage = null;
        return true;
      }

      if ( (Datastore.Items.Delete(items.Select(i => i.Id).ToArray(), out errorMessage )) == false)
        return false;

      if (IsValueCreated == false) return true;

      foreach(var item in items)
      {
        All.TryRemove(item.Id, out var removed);
      }

      Lookups.OnDelete(items);

      return true;
    }

    private Lazy<ConsoleLogger> _Logger {get;}
    public iLogger Logger => _Logger.Value;

    /// <summary>
    /// Changes only All: it adds new instances and removes items by id.
    /// </summary>
    public void Sync(DatastoreItem[] itemsToAdd, DatastoreItem[] itemsToRemove)
    {
      if (itemsToAdd.Any())
      {
        itemsToAdd.Process(item => Add(CreateInstance(item)));
      }

      if (itemsToRemove.Any())
      {
        itemsToRemove.Process(item => All.TryRemove(item.Id, out var ignored));
      }
    }

    /// <summary>
    /// Does nothing while Models.IsRefreshEnabled is false. Otherwise it refreshes the datastore
    /// items before the base collection and then calls the OnRefresh hook.
    /// </summary>
    public override void Refresh()
    {
      if (Models.IsRefreshEnabled == false) return;
      Datastore.Items.Refresh();
      base.Refresh();
      OnRefresh();
    }

    public virtual void OnRefresh()
    {
    }

    Selmelio.Database.Collections.OfItem iOfItems.Create(Dictionary<string,string> values) => Create(values);
    bool iOfItems.Get(int id, out Selmelio.Database.Collections.OfItem item)
    {
      if (Get(id, out var subItem))
      {
        item = subItem;
        return true;
      }

      item = null;
      return false;
    }

    void iOfItems.OnEdit(Editor editor)
    {
      // Only items already in the cache trigger OnEdit.
      if (All.TryGetValue(editor.Id, out var item)) OnEdit(item);
    }

    public virtual void OnEdit(T item)
    {
    }

    protected void MinimalDatabaseFootPrint()
    {
      Datastore.Items.IsAutoInsertActiveDisabled = true;
			Datastore.Items.IsAutoInsertDateAddedDisabled = true;
    }

    void iOfItems.OnUpdate(int id)
    {
      OnUpdate(id);
    }

    void ModelCollection.Subscribe(Action action)
    {
      base.Subscribe(action);
    }

    ConcurrentDictionary<int, T> iOfItems<T>.All => base.All;
    
    string iOfItems<T>.GenerateNewToken(string field)
    {
      return base.GenerateNewToken(field);
		}
    void iOfItems<T>.Subscribe(OfItemOnCrud<T> callback)
    {
      base.Subscribe(callback);
		}
  }
}

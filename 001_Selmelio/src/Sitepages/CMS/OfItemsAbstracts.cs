/*
 * Keeps a mixed collection of items from one datastore and picks each record's concrete type from
 * a type-name field in its data. The known types, their aliases, the default type and the
 * auto-created singleton types are each built lazily on first use, from typeof(T) and the plugin
 * types for T. Loading groups the records by type name and builds each group in parallel. Lookups
 * by type go through a group keyed on each item's runtime type name. The constructor also removes
 * duplicate singleton records and asks for missing ones to be created.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Selmelio.Sitepages.CMS {
	public abstract class OfItemsAbstracts<T, TModel> : OfItems<T, TModel> where T : OfItem where TModel : OfItemModel<T> {
		public const string DefaultTypeNameKey = "__typename__";

		public OfItemsAbstracts(WebsiteDatabase websiteDatabase, string datastoreName) : this(websiteDatabase, datastoreName, DefaultTypeNameKey) { }
		public OfItemsAbstracts(WebsiteDatabase websiteDatabase, string datastoreName, string typeNameKey, string idField) : this(websiteDatabase, datastoreName, typeNameKey) => SetIdField(idField);
		public OfItemsAbstracts(WebsiteDatabase websiteDatabase, string datastoreName, string typeNameKey) : base(websiteDatabase, datastoreName) {
			TypeNameKey = typeNameKey;
			_Types = ApplicationExtensions.GetLazy(TypesGetter);
			_AliasTypes = ApplicationExtensions.GetLazy(AliasTypesGetter);
			_Singletons = ApplicationExtensions.GetLazy(SingletonsGetter);
			_DefaultType = ApplicationExtensions.GetLazy(GetDefaultType);
			// Items are grouped by their exact runtime type name, so an item is found only under
			// its own type and never under a base type.
			ByType = Lookups.CreateGroup(f => f.GetType().FullName);
			// This call needs ByType to be set first. Any override of AutoCreateSingleton runs
			// here, before the derived constructor body has run.
			MaintainSingletons();
		}
		public OfItemsAbstracts(iWebsite website, string spid, string typeNameKey) : this(website.Databases.Primary, spid, typeNameKey) { }
		public OfItemsAbstracts(iWebsite website, string spid) : this(website, spid, DefaultTypeNameKey) { }

		private OfItems<T>.OfItemsLookupGroup<string> ByType { get; }
		private Lazy<ConcurrentDictionary<string, Type>> _Types { get; }
		public ConcurrentDictionary<string, Type> Types => _Types.Value;

		private Lazy<ConcurrentDictionary<string, Type>> _AliasTypes { get; }
		public ConcurrentDictionary<string, Type> AliasTypes => _AliasTypes.Value;

		private Lazy<ConcurrentDictionary<string, Type>> _Singletons { get; }
		public ConcurrentDictionary<string, Type> Singletons => _Singletons.Value;
		private ConcurrentDictionary<string, Type> SingletonsGetter() {
			ConcurrentDictionary<string, Type> dict = new ConcurrentDictionary<string, Type>();
			// Only concrete types count, and the attribute may be inherited. A singleton type
			// without AutoCreate is left out.
			foreach (var t in Types.Values.Where(t => !t.IsAbstract && t.IsDefined(typeof(SingletonAttribute), true))) {
				var singleton = t.GetCustomAttribute<SingletonAttribute>();
				if(singleton.AutoCreate) {
					dict.TryAdd(t.FullName, t);
				}				
			}			
			return dict;
		}
		private ConcurrentDictionary<string, Type> TypesGetter() {
			ConcurrentDictionary<string, Type> dict = new ConcurrentDictionary<string, Type>();
			Type main = typeof(T);
			// typeof(T) is added only when it can be instantiated. TryAdd keeps the first type
			// seen for a given full name.
			if(!main.IsAbstract && !main.IsInterface) { dict.TryAdd(main.FullName, main); }
			foreach(var ptype in WEBSITE.Plugins.TypesFor<T>()) {
				dict.TryAdd(ptype.FullName, ptype);
			}
			return dict;
		}

		private ConcurrentDictionary<string, Type> AliasTypesGetter() {
			ConcurrentDictionary<string, Type> dict = new ConcurrentDictionary<string, Type>();
			foreach(var type in Types.Values.ToArray()) {
				if(type.IsDefined(typeof(SameAsAttribute), false)) {
					foreach(SameAsAttribute attribute in type.GetCustomAttributes(typeof(SameAsAttribute), false)) {
						// If two types claim the same SameAs name, the type enumerated first keeps
						// it.
						dict.TryAdd(attribute.Name, type);
					}
				}
			}
			return dict;
		}

		public override ConcurrentDictionary<int, T> AllGetter() {
			ConcurrentDictionary<int, T> dict = new ConcurrentDictionary<int, T>();
			// Each group of records that share a type-name value fills the same shared dictionary.
			this.Datastore.Items.All().GroupBy(d => d.Data.Get(TypeNameKey)).Process(group => {
				CreateInstances(dict, group);
			});
			return dict;
		}

		public string TypeNameKey { get; }
		private Lazy<Type> _DefaultType { get; }
		public Type DefaultType => _DefaultType.Value;
		public virtual Type GetDefaultType() {
			var defaults = Types.Values.Where(t => t.IsDefined(typeof(DefaultAttribute), false)).ToArray();
			// With no [Default] type, T itself is the default, even when it is abstract.
			if(defaults.Length == 0) { return typeof(T); }
			if(defaults.Length > 1) {
				Logger.Important($"WARNING: Conflict - There are {defaults.Length} default types set: {defaults.Select(t => t.FullName).Join(", ")}");
			}
			return defaults[0];
		}
		/// <summary>
		/// Names resolve in this order: empty name, then exact full name, then alias, then the
		/// default. For example, a SameAs name on Site.Page resolves to Site.Page.
		/// </summary>
		public virtual Type ToType(string typeName) {
			if(typeName.IsEmpty()) { return DefaultType; }
			if(Types.TryGetValue(typeName, out Type type)) { return type; }
			if(AliasTypes.TryGetValue(typeName, out type)) { return type; }
			return DefaultType;
		}

		public virtual void CreateInstances(ConcurrentDictionary<int, T> dict, IGrouping<string, DatastoreItem> group) {
			Type type = ToType(group.Key);
			if(type.IsAbstract) {
				// An abstract result is logged only when the key is empty or names that abstract
				// type. Unknown names that fall back to an abstract default are skipped without a
				// message.
				if(group.Key.IsEmpty() || type.FullName == group.Key) {
					Logger.Important($"Error instantiating [{type.FullName}] from [{group.Key}] because it is an Abstract type");
				}
				return;
			}
			Exception error = null;
			// One failing record does not stop the rest of the group, but it is left out. Only one
			// caught exception is kept and logged.
			Parallel.ForEach(group, datastoreItem => {
				try {
					// The type needs a constructor that takes a DatastoreItem. Instances that are
					// not T are dropped.
					if(Activator.CreateInstance(type, datastoreItem) is T item) {
						dict.TryAdd(datastoreItem.Id, item);
					}
				} catch(Exception e) {
					error = e;
				}
			});
			if(error != null) {
				Logger.Important("Error instantiating [" + type.FullName + "] because " + error.Message);
			}
		}
		/// <summary>
		/// Unlike ToType, this method does not check AliasTypes. An alias name logs "not found" and
		/// falls back to DefaultType. Errors are logged with the record's data and then rethrown.
		/// </summary>
		public override T CreateInstance(DatastoreItem datastoreItem) {
			string typeName = datastoreItem.Data.Get(TypeNameKey);
			try {
				if(typeName.IsEmpty()) { return (T)Activator.CreateInstance(DefaultType, datastoreItem); }
				if(Types.TryGetValue(typeName, out Type type)) {
					return (T)Activator.CreateInstance(type, datastoreItem);
				}
				Logger.Important("WARNING: " + typeName + " not found.");
				return (T)Activator.CreateInstance(DefaultType, datastoreItem);
			} catch (Exception e) {
				Logger.Important($"[{Table.Name}][{datastoreItem.Id}] Error instantiating : {JsonConvert.SerializeObject(datastoreItem.Data.Data, Formatting.Indented)} --  {e}");
				throw;
			}
		}

		public bool TryGet<TType>(int id, out TType item) where TType : T {
			if(!All.TryGetValue(id, out T sitepage)) {
				item = default;
				return false;
			}
			try {
				// A failed cast is caught, so a wrong TType returns false instead of throwing.
				item = (TType)(object)sitepage;
				return true;
			} catch {
				item = default;
				return false;
			}
		}

		/// <summary>
		/// The new instance is built from the old item's datastore record, so a changed type name
		/// there can give a different runtime type.
		/// </summary>
		public T ReInstantiate(T oldItem) {
			All.TryRemove(oldItem.Id, out T _);
			T newItem = CreateInstance(oldItem.DatastoreItem);
			All.TryAdd(newItem.Id, newItem);
			Refresh();
			return newItem;
		}

		public TType[] GetAll<TType>() where TType : T { if(GetAll<TType>(out TType[] items)) { return items; } return new TType[0]; }

		public bool GetAll<TType>(out TType[] items) where TType : T {
			// The lookup matches the exact full name of TType. The method also returns false when
			// the group exists but is empty.
			if(!ByType.TryGetValue(typeof(TType).FullName, out T[] pages)) {
				items = new TType[0];
				return false;
			}
			List<TType> list = new List<TType>();
			foreach(var item in pages) {
				if(item is TType tItem) { list.Add(tItem); }
			}
			items = list.ToArray();
			return items.Length > 0;
		}
		public bool GetAll(Type type, out T[] items) { return ByType.TryGetValue(type.FullName, out items); }

		/// <summary>
		/// The item stays created even when the method returns false because it is not a TType.
		/// </summary>
		public virtual bool Create<TType>(TModel data, out TType newItem, out string errorMessage) where TType : T {
			T item = Create(data);
			if(item is TType ttype) {
				newItem = ttype;
				errorMessage = null;
				return true;
			} else {
				newItem = null;
				errorMessage = $"The item was created but couldn't be instantiated as [{typeof(TType).FullName}]";
				return false;
			}
		}

		public virtual bool Create<TType, TTModel>(TTModel data, out TType newItem, out string errorMessage) where TType : T where TTModel : TModel {
			T item = Create(data);
			if(item is TType ttype) {
				newItem = ttype;
				errorMessage = null;
				return true;
			} else {
				newItem = null;
				errorMessage = $"The item was created but couldn't be instantiated as [{typeof(TType).FullName}]";
				return false;
			}
		}

		private void MaintainSingletons() {
			// Duplicates are removed first, and only types that have no group at all get created.
			RemoveDuplicateSingletons();
			CreateSingletons();
		}
		private void CreateSingletons() {
			foreach(var singleton in Singletons.Values.ToArray()) {
				if(!ByType.TryGetValue(singleton.FullName, out T[] items)) {
					AutoCreateSingleton(singleton);
				}
			}
		}
		/// <summary>
		/// The base version only logs a message, so singletons are created only if a subclass
		/// overrides this method.
		/// </summary>
		public virtual void AutoCreateSingleton(Type type) {
			Logger.Important("No AutoCreateSingleton method has been defined.");
		}
		private void RemoveDuplicateSingletons() {
			foreach(var singleton in Singletons.Values.ToArray()) {
				if(ByType.TryGetValue(singleton.FullName, out T[] items)) {
					RemoveDuplicateSingletons(singleton, items);
				}
			}
		}
		private void RemoveDuplicateSingletons(Type type, T[] items) {
			if(items.Length < 2) { return; }
			// The record with the lowest Id is kept. For example, with ids 7, 3 and 9, record 3
			// stays and 7 and 9 are deleted.
			var toDelete = items.OrderBy(i => i.Id).Skip(1).ToArray();
			Delete(toDelete, out string _);
		}

	}
}

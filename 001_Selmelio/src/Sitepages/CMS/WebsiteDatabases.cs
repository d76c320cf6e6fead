/*
 * Finds, builds and looks up a website's databases. The primary database and a map of
 * plugin-supplied WebsiteDatabase types are each built on first use. The full set is built from
 * them, keyed by each type's full name passed through ToMD5. The primary goes in first, and every
 * other plugin type is created through a constructor that takes the website. Get<T> and Get(key)
 * read from that set, so a database whose construction failed is reported through the service
 * console and stays absent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Selmelio.Core;
using Selmelio.Database;

namespace Selmelio.Sitepages.CMS
{
	public class WebsiteDatabases
	{
		public WebsiteDatabase Primary => _Primary.Value;

		private iWebsite WEBSITE { get; }

		private Lazy<PrimaryWebsiteDatabase> _Primary { get; }

		private Lazy<ConcurrentDictionary<string, Type>> _Types { get; }

		private ConcurrentDictionary<string, Type> Types => _Types.Value;

		private Lazy<ConcurrentDictionary<string, WebsiteDatabase>> _All { get; }

		private ConcurrentDictionary<string, WebsiteDatabase> All => _All.Value;

		internal WebsiteDatabases(iWebsite website)
		{
			WEBSITE = website;
			// Assigns a static, so the default SQLite content comes from whichever
			// WebsiteDatabases was constructed last.
			SqLiteDatabase.DefaultDatabaseGetter = DefaultDatabaseGetter;
			_Primary = this.GetLazy(PrimaryGetter);
			_Types = this.GetLazy(TypesGetter);
			_All = this.GetLazy(AllGetter);
		}

		private PrimaryWebsiteDatabase PrimaryGetter()
		{
			return new PrimaryWebsiteDatabase(WEBSITE);
		}

		private byte[] DefaultDatabaseGetter()
		{
			return WEBSITE.RESOURCES.Binary("/engine/databases/default.db");
		}

		private ConcurrentDictionary<string, Type> TypesGetter()
		{
			ConcurrentDictionary<string, Type> concurrentDictionary = new ConcurrentDictionary<string, Type>();
			foreach (Type type in WEBSITE.Plugins.TypesFor<WebsiteDatabase>())
			{
				// Indexed by full name, so a type reported twice is kept once.
				concurrentDictionary[type.FullName] = type;
			}

			return concurrentDictionary;
		}

		private ConcurrentDictionary<string, WebsiteDatabase> AllGetter()
		{
			ConcurrentDictionary<string, WebsiteDatabase> concurrentDictionary;
			Dictionary<string, WebsiteDatabase> dictionary = new Dictionary<string, WebsiteDatabase> {
			{
				typeof(PrimaryWebsiteDatabase).FullName.ToMD5(),
				Primary
			} };
			concurrentDictionary = new ConcurrentDictionary<string, WebsiteDatabase>(dictionary);
			foreach (Type type in Types.Values)
			{
				string key = type.FullName.ToMD5();
				// The primary's key is already present, so a plugin list that includes
				// PrimaryWebsiteDatabase does not create a second instance.
				if (!concurrentDictionary.ContainsKey(key))
				{
					WebsiteDatabase database;
					string errorMessage;
					if (CreateDatabase(type, out database, out errorMessage))
					{
						concurrentDictionary[key] = database;
					}
					else
					{
						WEBSITE.SERVICE.ConsoleMessage(errorMessage);
					}
				}
			}

			return concurrentDictionary;
		}

		private bool CreateDatabase(Type type, out WebsiteDatabase item, out string errorMessage)
		{
			try
			{
				// Needs a constructor taking the website; a missing constructor or any other
				// exception is caught and reported with its message.
				item = Activator.CreateInstance(type, WEBSITE) as WebsiteDatabase;
				if (item != null)
				{
					errorMessage = null;
					return true;
				}

				errorMessage = "could not activate database " + type.FullName + " because it wouldn't box";
				return false;
			}
			catch (Exception ex)
			{
				errorMessage = "could not activate database " + type.FullName + " because " + ex.Message;
				item = null;
				return false;
			}
		}

		public bool Get<T>(out T database) where T : WebsiteDatabase
		{
			// Matches on T's exact full name, so asking for a base type does not find a registered
			// subclass.
			if (!All.TryGetValue(typeof(T).FullName.ToMD5(), out var value))
			{
				database = null;
				return false;
			}

			database = value as T;
			return database != null;
		}

		internal bool Get(string key, out WebsiteDatabase item)
		{
			return All.TryGetValue(key, out item);
		}
	}
}

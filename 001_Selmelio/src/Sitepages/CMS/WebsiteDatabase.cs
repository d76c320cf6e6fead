/*
 * Base for a website's databases: a subclass supplies GetDatabase, which is passed to a Cached
 * wrapper that Database reads from. Key runs the concrete type's full name through ToMD5, the same
 * key WebsiteDatabases files instances under.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Ado;

namespace Selmelio.Sitepages.CMS
{
	public abstract class WebsiteDatabase
	{
		public iWebsite WEBSITE { get; }

		protected abstract Selmelio.Database.Database GetDatabase();

		public WebsiteDatabase(iWebsite website)
		{
			WEBSITE = website;
			_Database = new Cached<Selmelio.Database.Database>(GetDatabase);
		}

		public string Key => GetType().FullName.ToMD5();

		private Cached<Selmelio.Database.Database> _Database { get; }

		public Selmelio.Database.Database Database => _Database.Value;

		public bool IsMinimalFootPrint { get; protected set; }
	}
}

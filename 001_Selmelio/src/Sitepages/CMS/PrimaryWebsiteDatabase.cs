/*
 * Supplies the website's main database. It first asks the environment for one. If that fails and a
 * database type is configured, it logs the reason and throws. If no type is configured, it falls
 * back to a SQL database built from the environment's instance, database name, username and
 * password settings.
 */
using System;
using Selmelio.Core;
using Selmelio.Database;

namespace Selmelio.Sitepages.CMS
{
	public class PrimaryWebsiteDatabase : WebsiteDatabase
	{
		public PrimaryWebsiteDatabase(iWebsite website)
			: base(website)
		{
		}

		protected override Selmelio.Database.Database GetDatabase()
		{
			// Routes database hook logging to the service console before any database is made, so
			// the failure message below reaches it.
			Hooks.Logger = WEBSITE.SERVICE.ConsoleMessage;
			if (WEBSITE.ENVIRONMENT.GetDatabase(false, out var database, out var errorMessage))
			{
				return database;
			}

			if (!WEBSITE.ENVIRONMENT.DatabaseType.IsEmpty())
			{
				Hooks.Logger?.Invoke("Could not get database type [" + WEBSITE.ENVIRONMENT.DatabaseType + "] because " + errorMessage);
				throw new Exception("Could not get database type [" + WEBSITE.ENVIRONMENT.DatabaseType + "] because " + errorMessage);
			}

			return new SqlDatabase(WEBSITE.ENVIRONMENT.DatabaseInstance, WEBSITE.ENVIRONMENT.Database, WEBSITE.ENVIRONMENT.DatabaseUsername, WEBSITE.ENVIRONMENT.DatabasePassword, false);
		}
	}
}

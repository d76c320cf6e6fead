/*
 * Prepares a SQL Server target for the plug-in. It connects to master on the target server with
 * the target credentials, creates the target database, then creates the messages table inside it.
 * Configure runs the two steps in that order and returns both results, without checking the first
 * before it starts the second.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Ado;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace PlcServer
{
	public class InitialConfigurator
	{
		public InitialConfigurator(ArgyleFoxDatabaseSettings targetDatabaseSettings)
		{
			TargetDatabaseSettings = targetDatabaseSettings;

			// Server-level statements go through master because the target database may not exist
			// yet and so cannot be the connection target.
			this.Master = new Selmelio.Database.SqlDatabase(targetDatabaseSettings.Server, "master", targetDatabaseSettings.Username, targetDatabaseSettings.Password, false).AdoDatabase;
		}

		private Selmelio.Database.Ado.Database Master { get; }

		private ArgyleFoxDatabaseSettings TargetDatabaseSettings { get; }

		public class Results
		{
			public AsyncResult CreateDatabase { get; set; }

			public AsyncResult CreateMessagesTable { get; set; }
		}

		public async Task<Results> Configure()
		{
			var results = new Results();

			results.CreateDatabase = await this.CreateDatabase();

			results.CreateMessagesTable = await this.CreateMessagesTable();

			return results;
		}

		private Task<AsyncResult> CreateDatabase()
		{
			// Closing brackets are doubled so the name stays inside the bracketed identifier; for
			// example, a]b becomes [a]]b].
			var sql = $"CREATE DATABASE [{TargetDatabaseSettings.Database?.Replace("]", "]]")}]";

			return this.Master.ExecuteAsync(sql);
		}

		private Task<AsyncResult> CreateWebUser()
		{
			var sql = $"CREATE LOGIN [webuser] WITH PASSWORD = N'{TargetDatabaseSettings.Password?.Replace("'", "''")}', CHECK_POLICY = OFF;";

			return this.Master.ExecuteAsync(sql);
		}

		private async Task<AsyncResult> CreateMessagesTable()
		{
			// Opens a separate connection to the target database, which CreateDatabase must
			// already have created.
			var connection = new Selmelio.Database.SqlDatabase(TargetDatabaseSettings.Server, TargetDatabaseSettings.Database, TargetDatabaseSettings.Username, TargetDatabaseSettings.Password, false).AdoDatabase;

			return await connection.ExecuteAsync(@"
                CREATE TABLE messages
                (
                    id int identity primary key,
                    press_id int,
                    counter int,
                    message_type_id int,
                    ip nvarchar(50),
                    numberofitems int,
                    created_at datetime,
                    ispushed int,
                    pushedat datetime,
                    items ntext
                );");
		}
	}
}

/*
 * Adapts the generic database layer to SQL Server: it builds connection strings, hands out
 * SqlClient connections, commands, adapters and builders, renders statement objects into T-SQL,
 * and maps column types both ways between the type enum and SQL Server type names. Single inserts
 * go through _SafeInsert, which binds values as parameters; on failure it ensures the table's
 * columns, retries once, and then falls back to BasicInsert, which inlines quoted values. Updates
 * follow the same path from _Updater to BasicUpdater, which edits the row through a data adapter.
 * Bulk inserts use SqlBulkCopy after a column check that runs once per table and column set. The
 * server version and the index map are loaded from the server only on first use, and the nested
 * Master class runs server-level work against the master database.
 */
using Selmelio.Core;
using Selmelio.Database.SqlStatements;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Selmelio.Database
{
	public class SqlDatabase : Database<SqlConnection, SqlCommand, SqlDataReader, SqlDataAdapter, SqlCommandBuilder>
	{
		/// <summary>
		/// Appended to an insert so the same command returns the identity value generated in this
		/// scope as an int, which ExecuteScalar then reads. It is left off when identity insert is
		/// on, because the id is then supplied by the caller.
		/// </summary>
		private const string InsertIntoSuffix = ";SELECT CAST(scope_identity() AS int);";

		internal string ConnectionString { get; }

		/// <summary>
		/// Values are inserted verbatim, and the static settings are read at call time. With the
		/// defaults, the tail of the string is "MultipleActiveResultSets=True;Max Pool
		/// Size=100;Connect Timeout=60;", since bool.ToString gives "True".
		/// </summary>
		internal static string GetConnectionString(string server, string databaseName, string username, string password)
		{
			return String.Format("Server={0};Initial Catalog={1};User ID={2};Password={3};MultipleActiveResultSets={4};Max Pool Size={5};Connect Timeout={6};", server, databaseName, username, password, MultipleActiveResultSets, MaxPoolSize, ConnectTimeout);
		}
		public SqlDatabase(EnvironmentConfiguration configuration, bool isReadonlyMode) : this(GetConnectionString(configuration.DatabaseInstance, configuration.Database, configuration.DatabaseUsername, configuration.DatabasePassword), isReadonlyMode)
		{ }


		public SqlDatabase(string server, string databaseName, string username, string password, bool isReadonlyMode) : this(GetConnectionString(server, databaseName, username, password), isReadonlyMode)
		{ }


		/// <summary>
		/// ToString(Select) renders this as "select [name] from sys.Tables", because the column is
		/// bracketed and the table is not.
		/// </summary>
		public override Select SelectTablesStatement { get; } = new Select("sys.Tables") { Columns = "name" };

		/// <summary>
		/// Neither the server version nor the index map contacts the server here; each is fetched
		/// when first read.
		/// </summary>
		public SqlDatabase(string connectionString, bool isReadonlyMode) : base(isReadonlyMode)
		{
			this.ConnectionString = connectionString;

			_ServerVersion = ActionExtensions.GetLazy(ServerVersionGetter);
			_Indexes = new Cached<Dictionary<string, Index>>(IndexesGetter);
		}

		protected override Selmelio.Database.Ado.Database AdoDatabaseGetter()
		{
			return new Selmelio.Database.Ado.SqlDatabase(ConnectionString);
		}

		public override bool IsConcurrencyEnabled()
		{
			return true;
		}

		/// <summary>
		/// Each call returns a new, closed connection, and the caller owns opening and disposing
		/// it.
		/// </summary>
		public override SqlConnection GetConnection()
		{
			return new SqlConnection(ConnectionString);
		}

		public override SqlCommand GetCommand(string sqlStatement, SqlConnection connection)
		{
			return new SqlCommand(sqlStatement, connection);
		}

		public override SqlDataAdapter GetDataAdapter(string sqlStatement, SqlConnection connection)
		{
			return new SqlDataAdapter(sqlStatement, connection);
		}

		public override SqlCommandBuilder GetCommandBuilder(SqlDataAdapter dataAdapter)
		{
			return new SqlCommandBuilder(dataAdapter);
		}

		/// <summary>
		/// Builds the statement piece by piece. For example, Limit 10, Columns "a, b", Table "t",
		/// Where "x=1" and OrderBy "a" give "select top 10 [a],[b] from t where (x=1) order by a".
		/// A Limit of 0 or less omits top, and Where is wrapped in parentheses so that any OR
		/// inside it stays grouped.
		/// </summary>
		public override string ToString(Select statement)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("select ");

			if (statement.Limit > 0)
			{
				sb.Append("top " + statement.Limit.ToString() + " ");
			}

			// Blank columns become "*". Any other value is split on commas, and each part is
			// trimmed and bracketed unless it already starts with "[".
			var columns = statement.Columns.Trim().OrDefault("*");
			if(columns!="*") columns = columns.Split(',').Select(i => Bracketify(i.Trim())).Join(",");

			sb.Append($"{columns} from {statement.Table}");

			if (!statement.Where.IsEmpty())
			{
				sb.Append(" where (" + statement.Where + ")");
			}

			if (!statement.OrderBy.IsEmpty())
			{
				sb.Append(" order by " + statement.OrderBy);
			}

			return sb.ToString();
		}

		private Lazy<ServerVersions> _ServerVersion { get; }
		public ServerVersions ServerVersion { get { return _ServerVersion.Value; } }

		/// <summary>
		/// Opens a connection and casts the major part of ServerVersion to the enum, so
		/// "14.00.1000" gives 14, which is SqlServer2017. Any failure, including being unable to
		/// connect, yields SqlServer2000, and a major number outside the enum is still cast as is.
		/// </summary>
		private ServerVersions ServerVersionGetter()
		{
			try
			{
				using (SqlConnection connection = GetConnection())
				{
					connection.Open();
					return (ServerVersions)connection.ServerVersion.Split('.')[0].ToInteger();
				}
			}
			catch
			{
				return ServerVersions.SqlServer2000;
			}
		}

		/// <summary>
		/// "name" becomes "[name]", while "[name]" is returned unchanged.
		/// </summary>
		protected override string Bracketify(string name)
		{
			if (name.StartsWith("[")) return name;
			return "[" + name + "]";
		}

		/// <summary>
		/// Numeric and bit values are written without quotes so that SQL Server reads them as
		/// numbers. Every other type uses the base class quoting.
		/// </summary>
		public override string QuoteValue(DatabaseTableColumnTypes type, string value)
		{
			switch (type)
			{
				case DatabaseTableColumnTypes.Integer:
				case DatabaseTableColumnTypes.Float:
				case DatabaseTableColumnTypes.Bool:
					return value;
			}

			return base.QuoteValue(type, value);
		}

		/// <summary>
		/// Reads one row with CommandBehavior.KeyInfo so that the schema table carries the key and
		/// read-only flags, then turns each schema row into column data with a lower-cased name.
		/// Errors while reading the schema are logged and the columns gathered so far are returned.
		/// If the reader cannot be obtained, the list comes back empty and the error message is
		/// dropped.
		/// </summary>
		public override List<DatabaseTableColumnData> ColumnsDataFor(string tableName)
		{
			List<DatabaseTableColumnData> result = new List<DatabaseTableColumnData>();
			string errorMessage1;
			this.WithDataReader("select top 1 * from [" + tableName + "]", CommandBehavior.KeyInfo, reader =>
				{
					try
					{
						var schema = reader.GetSchemaTable();

						foreach (DataRow row in schema.Rows)
						{
							var name = row["ColumnName"].ToString().ToLowerInvariant();
							var data = new DatabaseTableColumnData()
							{
								Name = row["ColumnName"].ToString().ToLowerInvariant(),
								Size = Converters.ToInteger(row["ColumnSize"]),
								Type = ToType(Converters.ToString(row["DataTypeName"])),
								AllowNulls = (bool)row["AllowDBNull"],
								IsAutoIncrement = (bool)row["IsAutoIncrement"],
								IsReadOnly = (bool)row["IsReadOnly"],
								IsKey = row["IsKey"].ToString().ToBool(),
							};

							result.Add(data);
						}
					}
					catch (Exception ex)
					{
						Logger(ex.ToString());
					}
				}, out errorMessage1);

			return result;
		}

		public override string AlterTableAddFieldStatement(string table, string columnName, DatabaseTableColumnTypes type, int size)
		{
			// For example, ("t", "c", Text, 50) gives "alter table t add c nvarchar(255)", because
			// ToType raises short text sizes.
			return $"alter table {table} add {columnName} {ToType(type, size)}";
		}

		public override string AlterTableAlterColumnStatement(string table, string columnName, DatabaseTableColumnTypes type, int size)
		{
			return $"alter table {table} alter column {columnName} {ToType(type, size)}";
		}

		/// <summary>
		/// Text, and any enum value not listed, becomes nvarchar of at least 255 characters. A size
		/// of 50 gives nvarchar(255), and 1000 gives nvarchar(1000).
		/// </summary>
		public override string ToType(DatabaseTableColumnTypes type, int size)
		{
			switch (type)
			{
				case DatabaseTableColumnTypes.DateTime:
					return "datetime";
				case DatabaseTableColumnTypes.Float:
					return "float";
				case DatabaseTableColumnTypes.Integer:
					return "int";
				case DatabaseTableColumnTypes.Memo:
					return "ntext";
				case DatabaseTableColumnTypes.Bool:
					return "bit";
				default:
					if (size < 255) size = 255;
					return "nvarchar(" + size.ToString() + ")";
			}
		}

		/// <summary>
		/// The match is exact and case-sensitive, and unknown names fall through to Text. The
		/// mapping does not round-trip: "varchar" maps to Text, and Text maps back to nvarchar.
		/// </summary>
		public override DatabaseTableColumnTypes ToType(string columnType)
		{
			switch (columnType)
			{
				case "date":
				case "time":
				case "datetime":
				case "datetime2":
				case "datetimeoffset":
				case "smalldatetime":
					return DatabaseTableColumnTypes.DateTime;

				case "bit":
					return DatabaseTableColumnTypes.Bool;

				case "smallint":
				case "int":
				case "bigint":
				case "tinyint":
					return DatabaseTableColumnTypes.Integer;

				case "real":
				case "decimal":
				case "float":
				case "money":
				case "smallmoney":
					return DatabaseTableColumnTypes.Float;

				case "text":
				case "ntext":
					return DatabaseTableColumnTypes.Memo;

				case "uniqueidentifier":
				case "varbinary":
				case "binary":
				case "char":
				case "nchar":
				case "varchar":
				case "nvarchar":
				default:
					return DatabaseTableColumnTypes.Text;
			}
		}

		public override string CreateTableStatement(string table, DatabaseTableColumnData[] columns)
		{
			// The table is always created in the dbo schema with an int identity primary key named
			// id as the first column. Each given column is then appended with the type returned by
			// its own GetType, and null columns leave only id.
			System.Text.StringBuilder sb = new System.Text.StringBuilder("create table dbo." + table + " ");
			StringBuilder fields = new StringBuilder("id int identity primary key");
			if (columns != null)
			{
				foreach (var column in columns)
				{
					fields.Append($", {column.Name} {column.GetType(this)}");
				}
			}

			return sb.Append($"({fields})").ToString();
		}

		public override string DeleteFromStatement(string table, string clause)
		{
			// An empty clause returns an empty string instead of an unconditional delete, so this
			// method never builds a statement that empties the whole table.
			if (clause.IsEmpty()) return string.Empty;

			return "delete from " + table + " where " + clause;
		}

		public string ToString(Insert statement, bool includeValues)
		{
			StringBuilder sb = new StringBuilder();

			// Identity insert must be switched on in the same batch before an explicit id can be
			// written to an identity column.
			if (statement.IsIdentityInsertOn)
			{
				sb.Append($"SET IDENTITY_INSERT {statement.Table.Name} ON; ");
			}

			sb.Append($"insert into {statement.Table.Name}");
			if (statement.Values.Any())
			{
				if (includeValues)
				{
					sb.Append($" ({statement.Values.Select(v => v.Key).Join(",")}) VALUES ({statement.Values.Select(v => v.QuotedValue).Join(",")})");
				}
				else
				{
					sb.Append($" ({statement.Values.Select(v => v.Key).Join(",")}) VALUES ({statement.Values.Select(v => "@" + v.Key).Join(",")})");
				}
			}

			if (!statement.IsIdentityInsertOn)
			{
				sb.Append(InsertIntoSuffix);
			}

			return sb.ToString();
		}
		/// <summary>
		/// The public rendering always inlines the quoted values.
		/// </summary>
		public override string ToString(Insert statement)
		{
			return ToString(statement, true);
		}

		/// <summary>
		/// Because the method is an iterator, nothing runs until enumeration starts. All rows are
		/// first loaded into a DataTable, and then producer is applied to each row. A load error is
		/// written to the console and the log, and whatever rows had loaded, possibly none, are
		/// still yielded.
		/// </summary>
		public override IEnumerable<T> Select<T>(string selectStatement, Func<DataRow, T> producer)
		{
			DataTable dataTable = new DataTable();
			string errorMessage1;
			this.WithDataReader(selectStatement, reader =>
				{
					try
					{
						dataTable.Load(reader);
					}
					catch (Exception ex)
					{
						Console.WriteLine("error in Select [" + selectStatement + "] because " + ex.Message);
						System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
						base.Logger("sql=" + selectStatement + ", ex=" + ex.ToString() + ", ***stacktrace***=" + t.ToString());
					}
				}, out errorMessage1);

			foreach (DataRow row in dataTable.Rows.AsParallel())
			{
				yield return producer(row);
			}
		}

		public override bool Insert(Insert statement, out int id, out string errorMessage)
		{
			return _SafeInsert(statement, out id, false, out errorMessage);
		}
		/// <summary>
		/// Keys are table and column combinations whose columns were already ensured by this
		/// instance. Entries are never removed, so Ensure runs only once per combination.
		/// </summary>
		private readonly ConcurrentDictionary<string, bool> BulkInsertColumnsChecked = new ConcurrentDictionary<string, bool>();
		/// <summary>
		/// Rejects the call in read-only mode, ensures the columns once, and copies every row into
		/// an all-string DataTable in which data[i] belongs to columns[i]. The rows are then
		/// written with SqlBulkCopy in batches of 1000. A data row shorter than columns throws
		/// outside any catch, so that exception escapes this method.
		/// </summary>
		public override bool InsertMany(DatabaseTable table, string[] columns, List<string[]> datas, out string errorMessage)
		{
			if (IsReadOnly)
			{
				errorMessage = "This database is in read-only mode";
				return false;
			}

			// Table "t" with columns a and b gives "t|a,b". The same columns in another order
			// count as a separate key and are checked again.
			var bulkKey = table.Name + "|" + columns.Join(",");
			if (!BulkInsertColumnsChecked.ContainsKey(bulkKey))
			{
				if (!table.Columns.Ensure(columns, out errorMessage))
				{
					errorMessage = "Error in InsertMany because " + errorMessage;
					return false;
				}

				BulkInsertColumnsChecked.TryAdd(bulkKey, true);
			}

			DataTable dt = new DataTable();
			foreach (var column in columns)
			{
				// Every column is typed as string, and SqlBulkCopy converts the values to the
				// destination column types.
				dt.Columns.Add(column, typeof(string));
			}
			foreach (var data in datas)
			{
				var row = dt.NewRow();

				int index = 0;
				foreach (var column in columns)
				{
					row[column] = data[index];
					index++;
				}

				dt.Rows.Add(row);
			}

			bool result = true;
			string err = null;

			if (!WithConnection(connection =>
				{
					try
					{
						// UseInternalTransaction gives each batch its own transaction, so batches
						// already committed stay in place if a later batch fails. FireTriggers
						// runs insert triggers, and TableLock locks the table for the duration of
						// the copy.
						SqlBulkCopy sbc = new SqlBulkCopy(connection, SqlBulkCopyOptions.UseInternalTransaction | SqlBulkCopyOptions.FireTriggers | SqlBulkCopyOptions.TableLock, null)
						{
							DestinationTableName = table.Name,
							BatchSize = 1000,
							BulkCopyTimeout = SqlDatabase.BulkCopyTimeout,
						};
						foreach (var column in columns)
						{
							// Columns are mapped by name, so the order of the destination table's
							// columns does not matter.
							sbc.ColumnMappings.Add(column, column);
						}
						sbc.WriteToServer(dt);
						result = true;
					}
					catch (Exception ex)
					{
						err = "Error in bulkinsert: columns=" + columns.Join(",") + " because " + ex.Message;
						result = false;
					}
				}, out errorMessage))
			{
				errorMessage = "Error getting WithConnection because " + errorMessage;
				return false;
			}
			// err is null on success, so a true result comes with a null message.
			errorMessage = err;
			return result;
		}
		/// <summary>
		/// Rejects the call in read-only mode, then runs a parameterized insert. On a first failure
		/// it ensures the table's columns and retries once with isRetry set. On a second failure it
		/// falls back to BasicInsert. The result is true only when an id above 0 was obtained.
		/// </summary>
		private bool _SafeInsert(Insert statement, out int id, bool isRetry, out string errorMessage)
		{
			if (IsReadOnly)
			{
				id = 0;
				errorMessage = "This database is in read-only mode";
				return false;
			}
			var idValue = statement.Values.FirstOrDefault(i => i.Key == statement.Table.IdField);
			// Without identity insert, any value for the id field is removed from
			// statement.Values, which changes the caller's statement so the database can generate
			// the id. With identity insert on, idValue is left in place and selects the
			// explicit-id path.
			if (!statement.IsIdentityInsertOn && idValue != null)
			{
				statement.Values.Remove(idValue);
				idValue = null;
			}
			var isIdentityInsert = idValue != null;
			var sb = ToString(statement, false);

			bool result = true;
			int _id = 0;
			string err = null;

			if (!WithCommand(sb, command =>
			{
				foreach (var item in statement.Values)
				{
					// Parameter names must match the @Key placeholders produced by
					// ToString(statement, false).
					command.Parameters.AddWithValue("@" + item.Key, item.Value.OrDefault(string.Empty));
				}
				// With identity insert there is no scope_identity suffix, so the command runs as a
				// non-query and the id is read back from the supplied value. A SqlException on the
				// first attempt goes to OnInsertSqlException, and the return skips the
				// identity-based path below.
				if (statement.IsIdentityInsertOn && idValue != null)
				{
					try
					{
						command.ExecuteNonQuery();
						_id = idValue.Value.ToInteger();
					}
					catch (SqlException ex)
					{
						if (isRetry)
						{
							err = $"[_SafeInsert][{ex.GetType().FullName}] {ex.Message}";
							result = false;
						}
						else
						{
							result = OnInsertSqlException(ex, statement, out _id, out err);
						}
					}
					catch (Exception ex)
					{
						err = $"[_SafeInsert][{ex.GetType().FullName}] {ex.Message}";
						result = false;
					}
					return;
				}

				try
				{
					// ExecuteScalar returns the value selected by InsertIntoSuffix. A result of 0
					// counts as failure, and a DBNull result makes Convert throw, which leads to
					// the general catch below.
					_id = Convert.ToInt32(command.ExecuteScalar());
					result = _id > 0;
				}
				catch (DBConcurrencyException) //concurrency exception
				{
					// Calls the public Insert, which starts over as a first attempt.
					result = Insert(statement, out _id, out err);
				}
				catch (SqlException ex)
				{
					// Syntax errors are not retried, because adding columns cannot change the
					// statement text. The SQL is appended to the message to help diagnose it.
					if (ex.Message.Contains("Incorrect syntax"))
					{
						err = ex.Message + " [" + sb + "]";
						result = false;
					}
					else if (!isRetry)
					{
						// A missing or too-small column is the error expected here. After Ensure,
						// the whole insert is rebuilt and run once more as a retry.
						if (statement.Table.Columns.Ensure(statement.Values, out err))
							result = _SafeInsert(statement, out _id, true, out err);
						else
						{
							err = "Error ensuring columns because" + err;
							result = false;
						}
					}
					else
					{
						// On the retry, the statement is attempted once more with inline values
						// instead of parameters.
						result = BasicInsert(statement, out _id, false, out err);

						if (!result)
						{
							Console.WriteLine("Error in SafeInsert because " + ex.Message);
						}
					}
				}
				catch (Exception ex)
				{
					if (!isRetry)
					{
						if (statement.Table.Columns.Ensure(statement.Values, out err))
							result = _SafeInsert(statement, out _id, true, out err);
						else
						{
							err = "Error ensuring columns because" + err;
							result = false;
						}
					}
					else
					{
						System.Console.WriteLine("Error in SafeInsert. Trying again using BasicInsert... ex=" + ex.ToString());
						result = BasicInsert(statement, out _id, false, out err);
					}
				}
			}, out errorMessage))
			{
				// The command itself could not be set up, so no insert ran.
				id = 0;
				errorMessage = "Error getting WithCommand because " + errorMessage;
				return false;
			}

			id = _id;
			errorMessage = err;
			return result && id > 0;
		}

		/// <summary>
		/// Builds one INSERT with quoted inline values plus the identity suffix and ignores
		/// IsIdentityInsertOn. Syntax errors fail at once, and any other error triggers exactly one
		/// more attempt with isRetry set. When flex is enabled, a "name" column is fetched or
		/// created on the table first.
		/// </summary>
		private bool BasicInsert(Insert statement, out int id, bool isRetry, out string errorMessage)
		{
			if (this.IsFlexEnabled)
			{
				DatabaseTableColumn col;
				string name;
				statement.Table.Columns.GetOrCreate("name", out col, out name);
			}

			StringBuilder sb = new StringBuilder($"INSERT INTO {statement.Table.Name} ({statement.Values.Select(i => i.Key).Join(",")}) VALUES ({statement.Values.Select(v => v.QuotedValue).Join(",")})" + InsertIntoSuffix);

			bool result = true;
			int _id = 0;
			string err = null;

			if (!WithCommand(sb.ToString(), command =>
				{
					try
					{
						_id = Convert.ToInt32(command.ExecuteScalar());
						if (_id > 0)
						{
							result = true;
						}
						else
						{
							result = false;
						}
					}
					catch (DBConcurrencyException) //concurrency exception
					{
						// A concurrency error restarts with isRetry false, so it is not counted as
						// the single retry.
						result = BasicInsert(statement, out _id, false, out err);
					}
					catch (SqlException ex)
					{
						if (ex.Message.Contains("Incorrect syntax"))
						{
							err = $"[BasicInsert] {ex.Message} [{sb}]";
							result = false;
						}
						else if (!isRetry)
						{
							result = BasicInsert(statement, out _id, true, out err);
						}
						else
						{
							err = $"[BasicInsert] {ex.Message} [{sb}]";
							result = false;
						}

					}
					catch (Exception ex)
					{
						if (!isRetry)
						{
							result = BasicInsert(statement, out _id, true, out err);
						}
						else
						{
							err = "Error in BasicInsert ex=" + ex.ToString();
							result = false;
						}
					}
				}, out errorMessage))
			{
				errorMessage = "Error in WithCommand because " + errorMessage;
				id = 0;
				return false;
			}

			id = _id;
			errorMessage = err;
			return result;
		}

		/// <summary>
		/// Only truncation errors, matched case-insensitively, are recovered from, by ensuring the
		/// columns for the values and retrying. Every other SQL error becomes a failure carrying
		/// the exception type and message.
		/// </summary>
		private bool OnInsertSqlException(SqlException ex, Insert statement, out int id, out string errorMessage)
		{
			if (ex.Message.Contains("string or binary data would be truncated", StringComparison.OrdinalIgnoreCase))
			{
				return InsertAfterTruncateError(statement, out id, out errorMessage);
			}
			else
			{
				errorMessage = $"[OnInsertSqlException][{ex.GetType().FullName}] {ex.Message}";
			}
			id = 0;
			return false;

		}
		/// <summary>
		/// Repeats the read-only guard because this path can be entered from inside an insert. The
		/// retry runs with isRetry true, so a second SQL error is not sent back here.
		/// </summary>
		private bool InsertAfterTruncateError(Insert statement, out int id, out string errorMessage)
		{
			if (IsReadOnly)
			{
				id = 0;
				errorMessage = "This database is in read-only mode";
				return false;
			}
			if (!statement.Table.Columns.Ensure(statement.Values, out errorMessage))
			{
				id = 0;
				return false;
			}
			return _SafeInsert(statement, out id, true, out errorMessage);
		}

		public override bool Updater(DatabaseTable table, int id, ColumnValues values, out string errorMessage)
		{
			return _Updater(table, id, values, false, out errorMessage);
		}

		private bool _Updater(DatabaseTable table, int id, ColumnValues values, bool isRetry, out string errorMessage)
		{
			if (IsReadOnly)
			{
				errorMessage = "This database is in read-only mode";
				return false;
			}
			if (table == null)
			{
				errorMessage = "Table is null";
				return false;
			}
			// Ids below 1 are rejected, because the identity column starts at 1 and 0 means no
			// row.
			if (id < 1)
			{
				errorMessage = "Id specified is " + id;
				return false;
			}

			if (!values.Any())
			{
				errorMessage = "No values specified";
				return false;
			}
			values = values.StripNullValues();


			var sb = new StringBuilder("UPDATE " + table.Name + " SET ");
			sb.Append(values.Where(p => p.Key.ToLower() != table.IdField).Select(p => p.Key + "=@" + p.Key).Join(","));
			// The id is an int, so it is written inline without quoting.
			sb.Append($" WHERE {table.IdField} = {id}");
			bool result = true;
			string err = null;

			if (!WithCommand(sb.ToString(), command =>
			{
				foreach (var item in values.Where(i => i.Key != table.IdField))
				{
					command.Parameters.AddWithValue("@" + item.Key, item.Value);
				}
				try
				{
					command.ExecuteNonQuery();
					result = true;
				}
				catch (DBConcurrencyException)//concurrency exception
				{
					// A concurrency error restarts the update as a first attempt.
					result = _Updater(table, id, values, false, out err);
				}
				catch
				{
					// The bare catch treats any error the same way: the first failure ensures the
					// columns, and the second goes to the adapter-based update.
					if (isRetry)
					{
						result = BasicUpdater(table, id, values, false, out err);
					}
					else if (table.Columns.Ensure(values, out err))
					{
						result = _Updater(table, id, values, true, out err);
					}
					else
					{
						err = "Error in _Updater because " + err;
						result = false;
					}
				}
			}, out errorMessage))
			{
				errorMessage = "Error in WithCommand because " + errorMessage;
				return false;
			}

			errorMessage = err;
			return result;
		}

		/// <summary>
		/// Ensures the updated columns, selects the target row, converts each value to its column's
		/// type, and lets SqlCommandBuilder generate and run the UPDATE. On failure it retries
		/// itself once. If no row has the given id, nothing changes and the result is still true.
		/// </summary>
		private bool BasicUpdater(DatabaseTable table, int id, ColumnValues values, bool isRetry, out string errorMessage)
		{
			DataSet dataSet = new DataSet();
			StringBuilder sql = new StringBuilder();
			var ukeys = values.Keys.Where(k => k != table.IdField).ToList();
			// The id field is left out of the columns passed to Ensure.
			if(!table.Columns.Ensure(ukeys.ToArray(), out errorMessage))
			{
				errorMessage = "Error in BasicUpdater because " + errorMessage;
				return false;
			}
			foreach (var key in ukeys)
			{
				sql = sql.AddToList(key + " = @p" + key, ", ");
			}

			if (!ukeys.Any())
			{
				sql = new StringBuilder("select " + table.AllFields);
			}
			else
			{
				// The id field is selected along with the updated columns because
				// SqlCommandBuilder needs a key column in the select to generate an UPDATE.
				sql = new StringBuilder("select " + table.IdField + "," + ukeys.ToStringList());
			}

			sql.Append($" FROM {table.Name} where {table.IdField} = {id}");

			bool result = true;
			string err = null;

			if (!WithConnection(connection =>
				{
					try
					{
						using (SqlDataAdapter da = GetDataAdapter(sql.ToString(), connection))
						{
							using (SqlCommandBuilder builder = GetCommandBuilder(da))
							{
								try
								{
									da.Fill(dataSet, table.Name);
								}
								catch (Exception ex)
								{
									err = "Error filling dataset sql=" + sql?.ToString() + ", ex=" + ex.ToString();
									result = false;
									return;
								}

								// The filter on a single id means this loop normally sees at most
								// one row.
								foreach (DataRow row in dataSet.Tables[table.Name].Rows)
								{
									foreach (ColumnValue item in values)
									{
										try
										{
											DatabaseTableColumn col;
											string key;
											// Values whose column cannot be fetched or created are
											// skipped silently.
											if (table.Columns.GetOrCreate(item.Key, out col, out key))
											{
												switch (col.Type)
												{
													case DatabaseTableColumnTypes.DateTime:
														row[item.Key] = item.Value.To<DateTime>();
														break;
													case DatabaseTableColumnTypes.Float:
														row[item.Key] = item.Value.To<Double>();
														break;
													case DatabaseTableColumnTypes.Integer:
														row[item.Key] = item.Value.To<Int32>();
														break;
													case DatabaseTableColumnTypes.Bool:
														// The value goes through ToBool and is stored as an
														// integer, giving 0 or 1 for the bit column.
														row[item.Key] = item.Value.To<Int32>().ToBool().ToInteger();
														break;
													case DatabaseTableColumnTypes.Memo:
														row[item.Key] = item.Value;
														break;
													default:
														row[item.Key] = item.Value;

														// Raises the column's recorded size to the value's
														// length when the value is longer.
														if (item.Value.Length > col.Size)
														{
															col.Size = item.Value.Length;
														}
														break;
												}
											}
										}
										catch (Exception ex)
										{
											// A failed conversion is logged and skipped, so the
											// remaining values are still written.
											Logger("Could not add value key=" + item.Key + ", ex=" + ex.ToString());
										}
									}
								}

								try
								{
									da.Update(dataSet, table.Name);
									result = true;
								}
								catch (DBConcurrencyException)//concurrency exception
								{
									// A concurrency error restarts as a first attempt instead of
									// using up the retry.
									result = BasicUpdater(table, id, values, false, out err);
								}
								catch (Exception ex)
								{
									if (isRetry)
									{
										err = "Error during BasicUpdater. table=" + table.Name + ", id=" + id + ", data=" + values.ToJson() + ", ex=" + ex.ToString();
										result = false;
									}
									else
									{
										result = BasicUpdater(table, id, values, true, out err);
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						err = "Error during update. table=" + table.Name + ", id=" + id + ", data=" + values.ToJson() + ", ex=" + ex.ToString();
						result = false;
					}
				}, out errorMessage))
			{
				errorMessage = "Error in WithConnection because " + errorMessage;
				return false;
			}

			errorMessage = err;
			return result;
		}




		public override string ToString(CreateIndex statement)
		{
			// Name and table are lower-cased and the columns are not bracketed. For example, name
			// "IX", table "T" and columns a and b give "CREATE INDEX ix on t (a, b)".
			return $"CREATE INDEX {statement.Name.ToLower()} on {statement.Table.ToLower()} ({statement.Columns.Join(", ")})";
		}

		static readonly string[] ReservedNames = new string[] { "check","order","transaction","to" };

		/// <summary>
		/// Counts the non-null id values in the bracketed table. On any error the count stays 0,
		/// and if several rows came back, the last one would win.
		/// </summary>
		public override int GetRecordsCount(DatabaseTable table)
		{
			var selectStatement = "select count(" + table.IdField + ") as total from " + Bracketify(table.Name);

			int result = 0;
			string errorMessage1;
			this.WithDataReader(selectStatement, reader =>
			{
				try
				{
					while (reader.Read())
					{
						result = reader.GetFieldValue<int>(0);
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("error in GetRecordsCount [" + selectStatement + "] because " + ex.Message);
				}
			}, out errorMessage1);

			return result;
		}

		protected override void AddWithValueTo(SqlCommand command, string key, string value)
		{
			command.Parameters.AddWithValue(key, value);
		}

		/// <summary>
		/// Wraps one row of the index query as a dictionary, and Name reads its "name" entry.
		/// </summary>
		public class Index
		{
			public Index(Dictionary<string, string> data)
			{
				this.Data = data;
			}
			private Dictionary<string, string> Data { get; }
			public string Name { get { return this.Data.Get("name"); } }
		}

		/// <summary>
		/// Index names mapped to their Index objects, loaded on first access.
		/// CreateIndexIfNecessary and CreateIndex add entries without reloading the map.
		/// </summary>
		private Cached<Dictionary<string, Index>> _Indexes { get; }
		private Dictionary<string, Index> Indexes { get { return _Indexes.Value; } }

		/// <summary>
		/// A failed load is logged and returns an empty map, so CreateIndexIfNecessary will then
		/// try to create indexes that may already exist.
		/// </summary>
		private Dictionary<string, Index> IndexesGetter()
		{
			Index[] indexes;
			string err;
			if (!this.GetIndexes(out indexes, out err))
			{
				Log("failed to get indexes because " + err);
				return new Dictionary<string, Index>();
			}
			return indexes.ToDictionaryLookup(i => i.Name);
		}

		/// <summary>
		/// Skips an index on id alone and any index of more than three columns. The name uses the
		/// sorted columns, so table "orders" with columns ["b","a"] gives "orders_by_a_b", while
		/// the index keeps the columns in the order given. An existing name in the map stops
		/// creation, and a failure is only logged.
		/// </summary>
		protected override void CreateIndexIfNecessary(string tableName, string[] columns)
		{
			if (columns.Length == 1 && columns[0] == "id") return;
			if (columns.Length > 3) return;

			string indexName = tableName + "_by_" + columns.OrderBy(i => i).Join("_");
			if (Indexes.ContainsKey(indexName)) return;

			Index index;
			string err;
			if (!this.CreateIndex(indexName, tableName, columns, out index, out err))
			{
				Log($"[{indexName}] error creating index because " + err);
				return;
			}

			Indexes[indexName] = index;
		}

		private bool CreateIndex(string indexName, string tableName, string[] columns, out Index index, out string errorMessage)
		{
			// Unlike ToString(CreateIndex), this bracketizes the column names and keeps the names'
			// case.
			var sql = $"create index {indexName} on {tableName} ({columns.Select(i => "[" + i + "]").Join(", ")})";
			if (!Execute(sql, out errorMessage))
			{
				index = null;
				return false;
			}

			Log($"[CreateIndex][{indexName}] created index");
			index = new Index(new Dictionary<string, string>() { { "index_name", indexName }, { "columns", columns.Join(",") } });
			Indexes[indexName] = index;
			return true;
		}

		private bool GetIndexes(out Index[] indexes, out string errorMessage)
		{
			// sys.indexes lists indexes across the whole current database, so name checks are
			// database-wide and not per table.
			var sql = "select name from sys.indexes";
			Dictionary<string, string>[] array;
			if (!this.Select(sql, null, false, out array, out errorMessage))
			{
				indexes = null;
				return false;
			}
			indexes = array.Select(i => new Index(i)).ToArray();
			return true;
		}

		/// <summary>
		/// These static settings are shared by all instances and read only when a connection string
		/// is built, so a change affects only strings built afterwards.
		/// </summary>
		public static int MaxPoolSize { get; set; } = 100;
		/// <summary>
		/// Measured in seconds and applied to every SqlBulkCopy in InsertMany.
		/// </summary>
		public static int BulkCopyTimeout { get; set; } = 120;
		public static bool MultipleActiveResultSets { get; set; } = true;
		public static int ConnectTimeout { get; set; } = 60;

		/// <summary>
		/// Static helpers that connect to the master database with the configured server and
		/// credentials, for work that must happen outside the target database.
		/// </summary>
		public class Master
		{
			const string DatabaseName = "master";
			/// <summary>
			/// Uses its own connection, separate from any instance's pooled string. CommandTimeout
			/// is 90000 seconds, so long operations such as CREATE DATABASE are not cut off, and
			/// any exception becomes false with the statement in the message.
			/// </summary>
			public static bool Execute(EnvironmentConfiguration config, string sqlStatement, out string errorMessage)
			{
				string connectionString = SqlDatabase.GetConnectionString(config.DatabaseInstance, DatabaseName, config.DatabaseUsername, config.DatabasePassword);

				try
				{
					using (SqlConnection connection = new SqlConnection(connectionString))
					{
						connection.Open();

						using (SqlCommand command = new SqlCommand(sqlStatement, connection))
						{
							command.CommandTimeout = 90000;
							command.ExecuteNonQuery();
						}

						connection.Close();
					}

					errorMessage = null;
					return true;
				}
				catch (Exception ex)
				{
					errorMessage = "Execution of [" + sqlStatement + "] failed because " + ex.Message;
					return false;
				}
			}
			public static bool Test(string server, string username, string password, out string errorMessage)
			{
				// The database name is left unset because GetDatabases always connects to master.
				// The underlying error is replaced with a generic message.
				EnvironmentConfiguration configuration = new EnvironmentConfiguration() { DatabaseInstance = server, DatabaseUsername = username, DatabasePassword = password };
				string[] databases;
				if (!GetDatabases(configuration, out databases, out errorMessage))
				{
					errorMessage = "Could not connect to database server with admin access.";
					return false;
				}
				errorMessage = null;
				return true;
			}
			public static bool GetDatabases(EnvironmentConfiguration config, out string[] databases, out string errorMessage)
			{
				string connectionString = SqlDatabase.GetConnectionString(config.DatabaseInstance, DatabaseName, config.DatabaseUsername, config.DatabasePassword);

				List<string> result = new List<string>();
				try
				{
					using (SqlConnection connection = new SqlConnection(connectionString))
					{
						connection.Open();

						// The "Databases" schema collection lists every database on the server,
						// one row each with a database_name column.
						var schema = connection.GetSchema("Databases");
						foreach (DataRow row in schema.Rows)
						{
							result.Add(row["database_name"].ToString());
						}

						connection.Close();
					}
					databases = result.ToArray();
					errorMessage = null;
					return true;
				}
				catch (Exception ex)
				{
					databases = null;
					errorMessage = "Could not get list of existing databases because " + ex.Message;
					return false;
				}

			}
			/// <summary>
			/// exists is null whenever the lookup fails, and it is set only when the method returns
			/// true.
			/// </summary>
			public static bool GetDoesDatabaseExist(EnvironmentConfiguration config, out bool? exists, out string errorMessage)
			{
				string[] databases;
				if (!GetDatabases(config, out databases, out errorMessage))
				{
					errorMessage = "Could not detect if " + config.Database + " exists because " + errorMessage;
					exists = null;
					return false;
				}
				exists = databases.Any(d => d.IsSameAs(config.Database));
				errorMessage = null;
				return true;
			}
			/// <summary>
			/// Returns a SqlDatabase for the configured database, creating it first only if it is
			/// missing. An existing database is reused without any changes.
			/// </summary>
			public static bool CreateDatabase(EnvironmentConfiguration config, out SqlDatabase database, out string errorMessage)
			{
				bool? exists;
				if (!GetDoesDatabaseExist(config, out exists, out errorMessage))
				{
					errorMessage = "Could not create database because " + errorMessage;
					database = null;
					return false;
				}
				if (exists.Value)
				{
					database = new SqlDatabase(config, false);
					errorMessage = null;
					return true;
				}

				string sql = "CREATE DATABASE " + config.Database;
				if (!SqlDatabase.Master.Execute(config, sql, out errorMessage))
				{
					errorMessage = "Could not create database because " + errorMessage;
					database = null;
					return false;
				}
				// SIMPLE recovery is requested for the new database, but the result of this
				// statement is not checked; errorMessage is reset to null either way.
				sql = "ALTER DATABASE " + config.Database + " SET RECOVERY SIMPLE";
				SqlDatabase.Master.Execute(config, sql, out errorMessage);

				database = new SqlDatabase(config, false);
				errorMessage = null;
				return true;
			}
		}

		private string BracketifyName(string i)
		{
			return Bracketify(i);
		}

		/// <summary>
		/// Each value equals the major version number that ServerVersionGetter casts from
		/// ServerVersion.
		/// </summary>
		public enum ServerVersions
		{
			SqlServer6 = 6,
			SqlServer7 = 7,
			SqlServer2000 = 8,
			SqlServer2005 = 9,
			SqlServer2008 = 10,
			SqlServer2012 = 11,
			SqlServer2014 = 12,
			SqlServer2016 = 13,
			SqlServer2017 = 14,
		}

		private static class ErrorMessages
		{
			public const string ConversionFailedWhenConvertingDateTime = "Conversion failed when converting date and/or time from character string";
		}
	}
}

/*
 * Implements the generic database layer for SQLite files. The constructor creates the directory
 * and, when no file exists, seeds it from DefaultDatabaseGetter or creates an empty one; it then
 * builds the connection string. The type also maps column types between the application's enum and
 * SQLite, and builds the text of create, alter, select, insert and delete statements.
 * WithConnection runs callers on one shared connection held in _Connection, while GetConnection
 * hands out new unopened ones. Insert and update paths first ensure the target columns exist and
 * run again when they catch DBConcurrencyException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Selmelio.Core;

namespace Selmelio.Database;

public class SqLiteDatabase : Database<SQLiteConnection, SQLiteCommand, SQLiteDataReader, SQLiteDataAdapter, SQLiteCommandBuilder>
{
	/// <summary>
	/// Appended to insert statements so that the same command also returns the new row's rowid as
	/// an int, which ExecuteScalar hands back as the id, e.g. "insert into pages (a) values
	/// ('x');SELECT CAST(last_insert_rowid() AS int);".
	/// </summary>
	private const string InsertIntoSuffix = ";SELECT CAST(last_insert_rowid() AS int);";

	/// <summary>
	/// Static, so it is shared by every instance; it is consulted only when the database file does
	/// not yet exist, and when it is null an empty SQLite file is created instead.
	/// </summary>
	public static Func<byte[]> DefaultDatabaseGetter { get; set; }

	/// <summary>
	/// Set once in the constructor and shared by the cached connection and GetConnection, so both
	/// open the same file with the same options.
	/// </summary>
	internal string ConnectionString { get; }

	private string LocalFilePath { get; }

	private string Password { get; }

	/// <summary>
	/// Set to true in the constructor, so TableDataFor defers to the base class and
	/// CreateTableStatement makes id an integer primary key.
	/// </summary>
	private bool AutoIdIncrement { get; }

	/// <summary>
	/// Takes the file path and password from the environment configuration and passes the read-only
	/// flag to the base.
	/// </summary>
	public SqLiteDatabase(EnvironmentConfiguration config, bool isReadOnly)
		: this(new FileInfo(config.DatabaseInstance), config.DatabasePassword, isReadOnly)
	{
	}

	public SqLiteDatabase(FileInfo databaseFile)
		: this(databaseFile, null)
	{
	}

	public SqLiteDatabase(FileInfo databaseFile, string databasePassword)
		: this(databaseFile, databasePassword, isReadOnly: false)
	{
	}

	/// <summary>
	/// Lists the names of user tables from sqlite_master.
	/// </summary>
	public override Selmelio.Database.SqlStatements.Select SelectTablesStatement { get; } = new Selmelio.Database.SqlStatements.Select("sqlite_master")
	{
		Columns = "name",
		// SQLite's own tables, such as sqlite_sequence, are not the site's.
		Where = "type='table' and name not like 'sqlite_%'"
	};

	private object UpdateLocker = new object();

	/// <summary>
	/// The order of steps matters: the directory must exist before the file can be seeded, and
	/// ConnectionString must be set before the delegate handed to Cached can open a connection with
	/// it.
	/// </summary>
	public SqLiteDatabase(FileInfo databaseFile, string databasePassword, bool isReadOnly)
		: base(isReadOnly)
	{
		if (!databaseFile.Directory!.Exists)
		{
			databaseFile.Directory.Create();
		}
		LocalFilePath = databaseFile.FullName;
		Password = databasePassword;
		ConnectionString = "Data Source=" + LocalFilePath + ";Version=3;Pooling=True;Max Pool Size=300;";
		// The password is appended only when it is non-empty, e.g. "Data
		// Source=/data/site.db;Version=3;Pooling=True;Max Pool Size=300;Password=pw;".
		if (!Password.IsEmpty())
		{
			ConnectionString = ConnectionString + "Password=" + Password + ";";
		}
		AutoIdIncrement = true;
		InstallDefaultDatabaseIfNecessary();
		_Connection = new Cached<SQLiteConnection>(delegate
		{
			SQLiteConnection connection = new SQLiteConnection(ConnectionString);
			connection.Open();
			return connection;
		});
	}

	/// <summary>
	/// Gives the base class a database object from the ADO layer that opens the same file path.
	/// </summary>
	protected override Selmelio.Database.Ado.Database AdoDatabaseGetter()
	{
		return new Selmelio.Database.Ado.SqliteDatabase(new FileInfo(LocalFilePath));
	}

	/// <summary>
	/// An existing file is never overwritten. FileMode.CreateNew throws if the file shows up
	/// between the check and the write, and that or any other write failure is only logged, so
	/// construction goes on.
	/// </summary>
	private void InstallDefaultDatabaseIfNecessary()
	{
		if (File.Exists(LocalFilePath))
		{
			return;
		}
		if (DefaultDatabaseGetter == null)
		{
			SQLiteConnection.CreateFile(LocalFilePath);
			return;
		}
		byte[] contents = DefaultDatabaseGetter();
		if (contents == null)
		{
			Logger("Error getting default database contents");
			return;
		}
		try
		{
			using (FileStream fileStream = new FileStream(LocalFilePath, System.IO.FileMode.CreateNew))
			{
				fileStream.Write(contents, 0, contents.Length);
			}
			Logger("Wrote default database successfully. Size=" + contents.Length);
		}
		catch (Exception ex)
		{
			Logger("Error writing default database because " + ex.Message);
		}
	}

	private Cached<SQLiteConnection> _Connection { get; }

	/// <summary>
	/// Returns a new, unopened connection that the caller must open and dispose; it is separate
	/// from the shared connection used by WithConnection.
	/// </summary>
	public override SQLiteConnection GetConnection()
	{
		return new SQLiteConnection(ConnectionString);
	}

	/// <summary>
	/// Runs the callback on the shared cached connection. Any exception thrown while the callback
	/// runs or while the connection is fetched becomes a false result with the exception message,
	/// and the connection is left open for the next caller.
	/// </summary>
	public override bool WithConnection(Action<SQLiteConnection> callback, out string errorMessage)
	{
		bool result = true;
		try
		{
			callback(_Connection.Value);
			errorMessage = null;
			result = true;
		}
		catch (Exception ex)
		{
			errorMessage = ex.Message;
			result = false;
		}
		return result;
	}

	public override SQLiteCommand GetCommand(string sqlStatement, SQLiteConnection connection)
	{
		return new SQLiteCommand(sqlStatement, connection);
	}

	public override SQLiteDataAdapter GetDataAdapter(string sqlStatement, SQLiteConnection connection)
	{
		return new SQLiteDataAdapter(sqlStatement, connection);
	}

	public override SQLiteCommandBuilder GetCommandBuilder(SQLiteDataAdapter dataAdapter)
	{
		return new SQLiteCommandBuilder(dataAdapter);
	}

	/// <summary>
	/// Only when AutoIdIncrement is false does it build the table data directly from the columns
	/// found in the schema.
	/// </summary>
	public override DatabaseTableData TableDataFor(string tableName)
	{
		if (AutoIdIncrement)
		{
			return base.TableDataFor(tableName);
		}
		return new DatabaseTableData
		{
			Name = tableName,
			Columns = ColumnsDataFor(tableName)
		};
	}

	/// <summary>
	/// Runs a one-row select with KeyInfo so that the reader's schema table describes every column.
	/// Names are lowercased, each column gets Size 65535, and the type is mapped through
	/// ToType(string). Schema errors are logged and the columns read so far are returned. If
	/// WithDataReader itself fails, its error is discarded and the list stays empty.
	/// </summary>
	public override List<DatabaseTableColumnData> ColumnsDataFor(string tableName)
	{
		List<DatabaseTableColumnData> result = new List<DatabaseTableColumnData>();
		string command = "select * from " + tableName + " limit 1";
		WithDataReader(command, CommandBehavior.KeyInfo, delegate(SQLiteDataReader reader)
		{
			try
			{
				DataTable schemaTable = reader.GetSchemaTable();
				foreach (DataRow row in schemaTable.Rows)
				{
					DatabaseTableColumnData databaseTableColumnData = new DatabaseTableColumnData();
					databaseTableColumnData.Name = row["ColumnName"].ToString().ToLowerInvariant();
					databaseTableColumnData.Size = 65535;
					databaseTableColumnData.Type = ToType(Converters.ToString(row["DataTypeName"]));
					result.Add(databaseTableColumnData);
				}
			}
			catch (Exception ex)
			{
				StackTrace stackTrace = new StackTrace();
				Logger("sql=" + command + ", ex=" + ex.ToString() + ", ***stacktrace***=" + stackTrace);
			}
		}, out var _);
		return result;
	}

	public override string AlterTableAddFieldStatement(string table, string columnName, DatabaseTableColumnTypes type, int size)
	{
		// A column named limit is wrapped in brackets because LIMIT is an SQL keyword and would
		// break the statement.
		if (columnName == "limit")
		{
			columnName = "[limit]";
		}
		// Text longer than 255 becomes Blob, which ToType still maps to "text"; e.g. ("pages",
		// "body", Text, 1000) yields "alter table pages add body text".
		if (type == DatabaseTableColumnTypes.Text && size > 255)
		{
			type = DatabaseTableColumnTypes.Blob;
		}
		return $"alter table {table} add {columnName} {ToType(type, size)}";
	}

	public override string AlterTableAlterColumnStatement(string table, string columnName, DatabaseTableColumnTypes type, int size)
	{
		if (columnName == "limit")
		{
			columnName = "[limit]";
		}
		if (type == DatabaseTableColumnTypes.Text && size > 255)
		{
			type = DatabaseTableColumnTypes.Blob;
		}
		return string.Empty;
	}

	/// <summary>
	/// The size is ignored. DateTime and Blob are stored as text and Boolean as integer, so only
	/// integer, real and text column types are ever produced.
	/// </summary>
	public override string ToType(DatabaseTableColumnTypes type, int size)
	{
		return type switch
		{
			DatabaseTableColumnTypes.DateTime => "text", 
			DatabaseTableColumnTypes.Real => "real", 
			DatabaseTableColumnTypes.Integer => "integer", 
			DatabaseTableColumnTypes.Blob => "text", 
			DatabaseTableColumnTypes.Boolean => "integer", 
			DatabaseTableColumnTypes.Text => "text", 
			_ => "text", 
		};
	}

	/// <summary>
	/// Matching ignores case. Integer names map to Integer and numeric names to Real. Both string
	/// and date names map to Blob, and so do unknown names after a console message, so a schema
	/// read never yields Text, DateTime or Boolean.
	/// </summary>
	public override DatabaseTableColumnTypes ToType(string columnType)
	{
		switch (columnType.ToLower())
		{
		case "int":
		case "integer":
			return DatabaseTableColumnTypes.Integer;
		case "decimal":
		case "float":
		case "money":
		case "real":
			return DatabaseTableColumnTypes.Real;
		case "blob":
			return DatabaseTableColumnTypes.Blob;
		case "varchar":
		case "date":
		case "text":
		case "nvarchar":
		case "datetime":
			return DatabaseTableColumnTypes.Blob;
		default:
			Console.WriteLine("*** Unknown type: " + columnType);
			return DatabaseTableColumnTypes.Blob;
		}
	}

	/// <summary>
	/// The id column always comes first and each further column's type comes from its
	/// GetType(this); e.g. one column name whose type is "text" gives "create table pages (id
	/// integer PRIMARY KEY, name text)".
	/// </summary>
	public override string CreateTableStatement(string table, DatabaseTableColumnData[]? columns)
	{
		StringBuilder stringBuilder = new StringBuilder("create table " + table + " ");
		StringBuilder columnDefinitions = new StringBuilder();
		if (AutoIdIncrement)
		{
			columnDefinitions.Append("id integer PRIMARY KEY");
		}
		else
		{
			columnDefinitions.Append("id integer");
		}
		if (columns != null)
		{
			foreach (DatabaseTableColumnData databaseTableColumnData in columns)
			{
				columnDefinitions.Append($", {databaseTableColumnData.Name} {databaseTableColumnData.GetType(this)}");
			}
		}
		return stringBuilder.Append($"({columnDefinitions})").ToString();
	}

	public override string DeleteFromStatement(string table, string clause)
	{
		// An empty clause returns an empty statement instead of an unqualified delete, so this
		// method never builds a statement that removes every row.
		if (clause.IsEmpty())
		{
			return string.Empty;
		}
		return "delete from " + table + " where " + clause;
	}

	/// <summary>
	/// This is an iterator, so nothing runs until enumeration starts. The whole result is then
	/// loaded into a DataTable before the first row goes to producer. Load failures are logged and
	/// whatever rows were loaded are still yielded.
	/// </summary>
	public override IEnumerable<T> Select<T>(string selectStatement, Func<DataRow, T> producer)
	{
		DataTable dataTable = new DataTable();
		// The async layer writes through connections of its own. A read of the schema table makes
		// this cached connection take in columns added there before the select reads its columns.
		WithCommand("SELECT COUNT(*) FROM sqlite_master", command => command.ExecuteScalar(), out _);
		WithDataReader(selectStatement, delegate(SQLiteDataReader reader)
		{
			try
			{
				dataTable.Load(reader);
			}
			catch (SQLiteException ex)
			{
				StackTrace stackTrace = new StackTrace();
				Logger("sql=" + selectStatement + ", ex=" + ex.ToString() + ", ***stacktrace***=" + stackTrace);
			}
			catch (Exception ex2)
			{
				StackTrace stackTrace2 = new StackTrace();
				Logger("sql=" + selectStatement + ", ex=" + ex2.ToString() + ", ***stacktrace***=" + stackTrace2);
			}
		}, out var _);
		foreach (DataRow item in dataTable.Rows.AsParallel())
		{
			yield return producer(item);
		}
	}

	private IEnumerable<int> XrefIds(string selectStatement)
	{
		return Select(selectStatement, (DataRow row) => (int)row["id"]);
	}

	/// <summary>
	/// Builds a parameterised insert in which each null value becomes an empty string. The id key
	/// is removed from the caller's values so that SQLite assigns the rowid. A concurrency failure
	/// repeats the insert, and any other failure falls back to BasicInsert.
	/// </summary>
	private bool _SafeInsert(DatabaseTable table, ColumnValues values, out int id, bool isRetry, out string errorMessage)
	{
		table.Columns.Ensure(values, out errorMessage);
		// This changes the caller's collection: the id field is gone from values after the call.
		if (values.ContainsKey(table.IdField))
		{
			values.Remove(table.IdField);
		}
		StringBuilder stringBuilder = new StringBuilder($"INSERT INTO {table.Name} ({values.Keys.Join(",")}) VALUES ({values.Keys.Select((string k) => "@" + k).Join(",")}){InsertIntoSuffix}");
		int result = 0;
		bool isSuccess = true;
		bool isConcurrentError = false;
		bool tryBasicInsert = false;
		string err = null;
		if (!WithCommand(stringBuilder.ToString(), delegate(SQLiteCommand command)
		{
			foreach (ColumnValue value in values)
			{
				command.Parameters.AddWithValue("@" + value.Key, value.Value.OrDefault(""));
			}
			try
			{
				result = Convert.ToInt32(command.ExecuteScalar());
				isSuccess = result > 0;
			}
			catch (DBConcurrencyException)
			{
				isConcurrentError = true;
				isSuccess = false;
			}
			catch (Exception)
			{
				tryBasicInsert = true;
				isSuccess = false;
			}
		}, out errorMessage))
		{
			id = 0;
			errorMessage = "Error in WithCommand because " + errorMessage;
			return false;
		}
		if (!isSuccess)
		{
			if (isConcurrentError)
			{
				return _SafeInsert(table, values, out id, isRetry, out err);
			}
			if (tryBasicInsert)
			{
				return BasicInsert(table, values, out id, isRetry: false, out err);
			}
		}
		errorMessage = err;
		id = result;
		return isSuccess;
	}

	/// <summary>
	/// Writes the quoted names and values straight into the SQL text. After the row is created, it
	/// sends the same values through Updater using the new id, so they also go through the typed
	/// update path.
	/// </summary>
	private bool BasicInsert(DatabaseTable table, ColumnValues values, out int id, bool isRetry, out string errorMessage)
	{
		table.Columns.Ensure(values.Keys.ToArray(), out errorMessage);
		List<string> columnNames = new List<string>();
		List<string> columnValues = new List<string>();
		foreach (ColumnValue item in values)
		{
			columnNames.Add(item.Key);
			columnValues.Add(item.Value);
		}
		StringBuilder sb = new StringBuilder($"INSERT INTO {table.Name} ({columnNames.Select((string v) => v.Quote()).Join(",")}) VALUES ({columnValues.Select((string v) => v.Quote()).Join(",")}){InsertIntoSuffix}");
		int result = 0;
		bool isSuccess = true;
		string err = null;
		if (!WithCommand(sb.ToString(), delegate(SQLiteCommand command)
		{
			try
			{
				result = Convert.ToInt32(command.ExecuteScalar());
				isSuccess = Updater(table, result, values, out err);
			}
			catch (DBConcurrencyException)
			{
				isSuccess = BasicInsert(table, values, out result, isRetry: false, out err);
			}
			catch (Exception ex)
			{
				err = "Error in BasicInsert: sql=" + sb + ", ex=" + ex.Message;
				isSuccess = false;
			}
		}, out errorMessage))
		{
			errorMessage = "Error in WithCommand because " + errorMessage;
			id = 0;
			return false;
		}
		errorMessage = err;
		id = result;
		return isSuccess;
	}

	/// <summary>
	/// Public entry point; updates always begin as a first attempt with isRetry set to false.
	/// </summary>
	public override bool Updater(DatabaseTable table, int id, ColumnValues values, out string errorMessage)
	{
		return _Updater(table, id, values, isRetry: false, out errorMessage);
	}

	private bool _Updater(DatabaseTable table, int id, ColumnValues values, bool isRetry, out string errorMessage)
	{
		if (table is null)
		{
			errorMessage = "Table is null";
			return false;
		}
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
		table.Columns.Ensure(values, out errorMessage);
		StringBuilder stringBuilder = new StringBuilder("UPDATE " + table.Name + " SET ");
		// Any key equal to "id", in any case, is left out of SET so the row's key never changes;
		// its parameter is still added below.
		stringBuilder.Append(values.Where((ColumnValue p) => p.Key.ToLower() != "id").Select((ColumnValue p) => p.Key + "=@" + p.Key).Join(","));
		stringBuilder.Append($" WHERE {table.IdField} = {id}");
		bool result = true;
		string err = null;
		bool isConcurrentError = false;
		bool tryBasicUpdater = false;
		if (!WithCommand(stringBuilder.ToString(), delegate(SQLiteCommand command)
		{
			foreach (ColumnValue value in values)
			{
				command.Parameters.AddWithValue("@" + value.Key, value.Value);
			}
			try
			{
				command.ExecuteNonQuery();
				result = true;
			}
			catch (DBConcurrencyException)
			{
				isConcurrentError = true;
				result = false;
			}
			catch
			{
				// Other failures switch to BasicUpdater only on a retry; on a first attempt the
				// result is simply false.
				if (isRetry)
				{
					tryBasicUpdater = true;
					result = false;
				}
				else
				{
					result = false;
					err = "Error in _Updater because " + err;
				}
			}
		}, out errorMessage))
		{
			errorMessage = "Error in WithCommand because " + errorMessage;
			return false;
		}
		if (!result)
		{
			if (isConcurrentError)
			{
				return _Updater(table, id, values, isRetry: false, out err);
			}
			if (tryBasicUpdater)
			{
				return BasicUpdater(table, id, values, isRetry: false, out err);
			}
		}
		errorMessage = err;
		return result;
	}

	/// <summary>
	/// Selects the row by id, limited to the changed columns plus id, so that SQLiteCommandBuilder
	/// can generate the matching update. It writes typed values into the row and saves them with
	/// Update. A concurrency failure repeats the update with isRetry false. Any other Update
	/// failure repeats once with isRetry true, and a second failure returns an error that includes
	/// the values as JSON.
	/// </summary>
	private bool BasicUpdater(DatabaseTable table, int id, ColumnValues values, bool isRetry, out string errorMessage)
	{
		DataSet dataSet = new DataSet();
		StringBuilder sql = new StringBuilder();
		// Every key except the id field is updated, and GetOrCreate makes sure each of those
		// columns exists before the select names it.
		List<string> list = values.Keys.Where((string k) => k != table.IdField).ToList();
		foreach (string item in list)
		{
			sql = sql.AddToList(item + " = @p" + item, ", ");
			table.Columns.GetOrCreate(item, out var _, out var _);
		}
		if (!list.Any())
		{
			sql = new StringBuilder("select " + table.AllFields.Select((char f) => $"[{f}]"));
		}
		else
		{
			sql = new StringBuilder("select " + table.IdField + "," + list.Select((string f) => "[" + f + "]").ToStringList());
		}
		sql.Append($" FROM {table.Name} where {table.IdField} = {id}");
		bool isConcurrentError = false;
		bool tryAgain = false;
		bool result = true;
		string err = null;
		if (!WithConnection(delegate(SQLiteConnection connection)
		{
			try
			{
				using SQLiteDataAdapter mainAdapter = GetDataAdapter(sql.ToString(), connection);
				using (GetCommandBuilder(mainAdapter))
				{
					try
					{
						mainAdapter.Fill(dataSet, table.Name);
					}
					catch (Exception ex)
					{
						err = "Error filling dataset sql=" + sql + ", ex=" + ex.ToString();
						result = false;
						return;
					}
					{
						// The where clause limits this loop to the row with the given id.
						foreach (DataRow row in dataSet.Tables[table.Name].Rows)
						{
							foreach (ColumnValue value in values)
							{
								try
								{
									// Values whose column cannot be found or created are skipped.
									// A failed conversion is logged and leaves that field
									// unchanged, so a bad value does not stop the other fields
									// from being written.
									if (!table.Columns.GetOrCreate(value.Key, out var column, out var errorMessage2))
									{
										continue;
									}
									switch (column.Type)
									{
									case DatabaseTableColumnTypes.DateTime:
										row[value.Key] = Converters.To<DateTime>(value.Value);
										break;
									case DatabaseTableColumnTypes.Real:
										row[value.Key] = Converters.To<double>(value.Value);
										break;
									case DatabaseTableColumnTypes.Boolean:
										// Booleans are stored as integers: the value is parsed as
										// an int, turned into a bool, then back into an int.
										row[value.Key] = Converters.To<int>(value.Value).ToBool().ToInteger();
										break;
									case DatabaseTableColumnTypes.Integer:
										row[value.Key] = Converters.To<int>(value.Value);
										break;
									case DatabaseTableColumnTypes.Blob:
										row[value.Key] = value.Value;
										break;
									// For text and any other type, the column's recorded Size
									// grows to the longest value written, e.g. Size 100 and a
									// 300-character value give Size 300.
									default:
										row[value.Key] = value.Value;
										if (value.Value.Length > column.Size)
										{
											column.Size = value.Value.Length;
										}
										break;
									}
								}
								catch (Exception ex2)
								{
									Logger("Could not add value key=" + value.Key + ", ex=" + ex2);
								}
							}
						}
						try
						{
							mainAdapter.Update(dataSet, table.Name);
							result = true;
						}
						catch (DBConcurrencyException)
						{
							isConcurrentError = true;
							result = false;
						}
						catch (Exception ex3)
						{
							if (isRetry)
							{
								err = "Error during BasicUpdater. table=" + table.Name + ", id=" + id + ", data=" + values.ToJson() + ", ex=" + ex3.ToString();
								result = false;
							}
							else
							{
								tryAgain = true;
								result = false;
							}
						}
					}
				}
			}
			catch (Exception ex4)
			{
				err = "Error during update. table=" + table.Name + ", id=" + id + ", data=" + values.ToJson() + ", ex=" + ex4.ToString();
				result = false;
			}
		}, out errorMessage))
		{
			errorMessage = "Error in WithConnection because " + errorMessage;
			return false;
		}
		if (!result)
		{
			if (isConcurrentError)
			{
				return BasicUpdater(table, id, values, isRetry: false, out err);
			}
			if (tryAgain)
			{
				return BasicUpdater(table, id, values, isRetry: true, out err);
			}
		}
		errorMessage = err;
		return result;
	}

	/// <summary>
	/// Each row is paired with the column at the same index, so a row longer than columns throws
	/// and a shorter one leaves the remaining columns out. Rows are inserted one at a time, and the
	/// result is false if any row fails. errorMessage holds the message from the last row only.
	/// </summary>
	public override bool InsertMany(DatabaseTable table, string[] columns, List<string[]> datas, out string errorMessage)
	{
		table.Columns.Ensure(columns, out var _);
		errorMessage = null;
		DataTable dataTable = new DataTable();
		foreach (string columnName in columns)
		{
			dataTable.Columns.Add(columnName, typeof(string));
		}
		bool result = true;
		foreach (string[] data in datas)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for (int j = 0; j < data.Length; j++)
			{
				dictionary[columns[j]] = data[j];
			}
			if (!Insert(new Selmelio.Database.SqlStatements.Insert(table, dictionary), out var _, out errorMessage))
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// For example, Select("pages") with Columns "id,title", Where "id&gt;3", OrderBy "id" and
	/// Limit 10 gives "select id,title from pages where (id&gt;3) order by id limit 10". A limit of
	/// 0 or less adds no limit clause.
	/// </summary>
	public override string ToString(Selmelio.Database.SqlStatements.Select statement)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("select ");
		stringBuilder.Append($"{statement.Columns} from {statement.Table}");
		if (!statement.Where.IsEmpty())
		{
			stringBuilder.Append(" where (" + statement.Where + ")");
		}
		if (!statement.OrderBy.IsEmpty())
		{
			stringBuilder.Append(" order by " + statement.OrderBy);
		}
		if (statement.Limit > 0)
		{
			stringBuilder.Append(" limit " + statement.Limit);
		}
		return stringBuilder.ToString();
	}

	public override string ToString(Selmelio.Database.SqlStatements.Insert statement)
	{
		StringBuilder stringBuilder = new StringBuilder();
		// With identity insert on, an explicit id replaces any existing row with that key instead
		// of failing on the primary key.
		if (statement.IsIdentityInsertOn)
		{
			stringBuilder.Append($"insert or replace into {statement.Table.Name}");
		}
		else
		{
			stringBuilder.Append($"insert into {statement.Table.Name}");
		}
		if (statement.Values.Any())
		{
			stringBuilder.Append(" (" + statement.Values.Select((ColumnValue v) => v.Key.Quote()).ToArray().Join(",") + ") values (" + statement.Values.Select((ColumnValue v) => v.QuotedValue).ToArray().Join(",") + ")");
		}
		stringBuilder.Append(InsertIntoSuffix);
		return stringBuilder.ToString();
	}

	public override bool Insert(Selmelio.Database.SqlStatements.Insert statement, out int id, out string errorMessage)
	{
		return _Insert(statement, isRetry: false, out id, out errorMessage);
	}

	/// <summary>
	/// Runs the literal insert text and reads the new rowid. A concurrency failure runs the whole
	/// insert again. Any other failure returns false, id 0 and a message that includes the SQL.
	/// </summary>
	private bool _Insert(Selmelio.Database.SqlStatements.Insert statement, bool isRetry, out int id, out string errorMessage)
	{
		statement.Table.Columns.Ensure(statement.Values, out errorMessage);
		string sql = ToString(statement);
		int result = 0;
		bool isSuccessful = true;
		string err = null;
		bool isConcurrentError = false;
		if (!WithCommand(sql, delegate(SQLiteCommand command)
		{
			try
			{
				result = Convert.ToInt32(command.ExecuteScalar());
			}
			catch (DBConcurrencyException)
			{
				isConcurrentError = true;
				isSuccessful = false;
			}
			catch (Exception ex)
			{
				err = "Error in Insert because ExecuteScalar() failed because " + ex.Message + ". statement=" + sql;
				isSuccessful = false;
			}
		}, out errorMessage))
		{
			errorMessage = "Error in WithCommand because " + errorMessage;
			id = 0;
			return false;
		}
		if (!isSuccessful && isConcurrentError)
		{
			return _Insert(statement, isRetry: true, out id, out err);
		}
		errorMessage = err;
		id = result;
		return isSuccessful;
	}

	/// <summary>
	/// The key is used as the parameter name exactly as given, so it must match the name in the
	/// SQL, prefix included.
	/// </summary>
	protected override void AddWithValueTo(SQLiteCommand command, string key, string value)
	{
		command.Parameters.AddWithValue(key, value);
	}

	private static class ErrorMessages
	{
		public const string ConversionFailedWhenConvertingDateTime = "Conversion failed when converting date and/or time from character string";
	}
}

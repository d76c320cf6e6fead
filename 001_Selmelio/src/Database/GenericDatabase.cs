/*
 * Implements Execute and Select for any ADO.NET provider on top of provider-specific abstract
 * factories for connections, commands, adapters and parameter binding. Each call nests WithCommand
 * inside WithConnection: a fresh connection is opened, a command is built on it, the callback
 * runs, and both are disposed. Exceptions from the connection or the callback become a false
 * return with their message. Execute and Select also catch failures of the statement itself and
 * report them with the SQL text. When IsConcurrencyEnabled returns false, commands run through
 * WithCommand on one instance go one at a time under a private lock.
 */
using Selmelio.Core;
using System.Data;
using System.Data.Common;

namespace Selmelio.Database
{
    /// <summary>
    /// The ADO.NET plumbing shared by the database classes: connections, commands and readers of
    /// one provider.
    /// </summary>
    public abstract class Database<TConnection, TCommand, TDataReader, TDataAdapter, TCommandBuilder> : Database
        where TConnection : DbConnection
        where TCommand : DbCommand
        where TDataReader : DbDataReader
        where TDataAdapter : DbDataAdapter
        where TCommandBuilder : DbCommandBuilder
    {
        /// <summary>
        /// Execute refuses to run any statement when IsReadOnly is true.
        /// </summary>
        protected Database(bool isReadOnly) : base(isReadOnly)
        {
        }

        public abstract TConnection GetConnection();
        public abstract TCommand GetCommand(string sqlStatement, TConnection connection);
        public abstract TDataAdapter GetDataAdapter(string sqlStatement, TConnection connection);
        public abstract TCommandBuilder GetCommandBuilder(TDataAdapter dataAdapter);
        /// <summary>
        /// Binds one named parameter; Select passes keys with "@" in front.
        /// </summary>
        protected abstract void AddWithValueTo(TCommand command, string key, string value);

        /// <summary>
        /// Opens a new connection for the callback. False, with the exception's message, when the
        /// connection or the callback throws.
        /// </summary>
        public virtual bool WithConnection(Action<TConnection> callback, out string errorMessage)
        {
            try
            {
                // The using block disposes the connection even when the callback throws.
                using (var connection = GetConnection())
                {
                    connection.Open();
                    callback(connection);
                }
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the exception is not rethrown.
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The lock is per instance, so separate database objects do not wait on each other.
        /// </summary>
        private readonly object CommandLocker = new object();

        /// <summary>
        /// A database without concurrency runs one command at a time.
        /// </summary>
        public bool WithCommand(string sqlStatement, Action<TCommand> callback, out string errorMessage)
        {
            // With concurrency enabled, commands run in parallel, each on its own connection.
            if (IsConcurrencyEnabled())
            {
                return _WithCommand(sqlStatement, callback, out errorMessage);
            }
            lock (CommandLocker)
            {
                return _WithCommand(sqlStatement, callback, out errorMessage);
            }
        }

        private bool _WithCommand(string sqlStatement, Action<TCommand> callback, out string errorMessage)
        {
            return WithConnection(connection =>
            {
                // The command is disposed before the connection it was created on.
                using (var command = GetCommand(sqlStatement, connection))
                {
                    callback(command);
                }
            }, out errorMessage);
        }

        public bool WithDataReader(string sqlStatement, Action<TDataReader> callback, out string errorMessage)
        {
            return WithDataReader(sqlStatement, CommandBehavior.Default, callback, out errorMessage);
        }

        public bool WithDataReader(string sqlStatement, CommandBehavior behavior, Action<TDataReader> callback, out string errorMessage)
        {
            return WithCommand(sqlStatement, command =>
            {
                // If the provider's reader is not a TDataReader, the cast throws, and
                // WithConnection turns that into errorMessage.
                using (var reader = (TDataReader)command.ExecuteReader(behavior))
                {
                    callback(reader);
                }
            }, out errorMessage);
        }

        public override bool Execute(string sqlStatement, out string errorMessage)
        {
            if (IsReadOnly)
            {
                errorMessage = "This database is in read-only mode";
                return false;
            }
            // err is captured by the lambda because an out parameter cannot be assigned inside
            // one.
            string err = null;
            if (!WithCommand(sqlStatement, command =>
            {
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Caught here so the message names the SQL that failed; connection failures
                    // come back from WithCommand without that prefix.
                    err = $"Execution of [{sqlStatement}] failed because {ex.Message}";
                }
            }, out errorMessage))
            {
                return false;
            }
            // Reached only when the connection worked, so err alone decides the result.
            errorMessage = err;
            return err == null;
        }

        public override bool Select(string sqlStatement, Dictionary<string, string> parameters, bool isStoredProcedure, out Dictionary<string, string>[] rows, out string errorMessage)
        {
            var result = new List<Dictionary<string, string>>();
            string err = null;
            if (!WithCommand(sqlStatement, command =>
            {
                // In stored-procedure mode, sqlStatement is the procedure's name.
                if (isStoredProcedure) command.CommandType = CommandType.StoredProcedure;
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                    {
                        // Example: the entry {"id", "5"} binds parameter @id with the value "5".
                        AddWithValueTo(command, "@" + parameter.Key, parameter.Value);
                    }
                }
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column names match in any case; when two columns share a name, the
                            // last value read wins.
                            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // Every value is turned into a string by Converters.ToString.
                                row[reader.GetName(i)] = Converters.ToString(reader.GetValue(i));
                            }
                            result.Add(row);
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = $"Select [{sqlStatement}] failed because {ex.Message}";
                }
            }, out errorMessage))
            {
                // rows is null only when the connection or command failed. A failing query returns
                // false with whatever rows were read before it failed, possibly none.
                rows = null;
                return false;
            }
            rows = result.ToArray();
            errorMessage = err;
            return err == null;
        }
    } // Database<>
} // Selmelio.Database

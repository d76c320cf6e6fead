/*
 * Turns the database type named in the environment configuration into a live database object. On
 * first use it scans every loaded assembly for non-abstract types that have the Database interface
 * and caches them by full name. GetDatabase looks the configured name up there, falls back to a
 * short alias table, then activates the type with the environment and a read-only flag. Every
 * failure path returns false with a null database and a message instead of throwing.
 */
using Selmelio.Core;
using System;
using System.Reflection;
using System.Collections.Concurrent;

using System.Linq;
using System.Collections.Generic;
using Selmelio.Database;
namespace Selmelio.Sitepages.CMS
{
    public static class EnvironmentExtensions
    {
        /// <summary>
        /// Lazy runs the scan once, on first access, and its default thread mode keeps concurrent
        /// first callers from scanning twice; assemblies loaded after that first access are never
        /// added.
        /// </summary>
        static Lazy<ConcurrentDictionary<string, Type>> _DatabaseTypes { get; } = new Lazy<ConcurrentDictionary<string, Type>>(DatabaseTypesGetter);
        static ConcurrentDictionary<string, Type> DatabaseTypes
        {
            get
            {
                return _DatabaseTypes.Value;
            }
        }
        static ConcurrentDictionary<string, Type> DatabaseTypesGetter()
        {
            var dictionary = new ConcurrentDictionary<string, Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // An assembly whose types can't be listed is skipped silently, so it only drops
                // its own types from the table.
                try
                {
                    foreach (var type in assembly.GetTypes().Where(t => t.HasInterface(typeof(Database.Database)) && !t.IsAbstract))
                    {
                        // TryAdd keeps the first type seen for a full name; a later duplicate is
                        // ignored.
                        dictionary.TryAdd(type.FullName, type);
                    }
                }
                catch
                {

                }
            }
            return dictionary;
        }
        /// <summary>
        /// Maps a short name to a full type name; the target must still be among the scanned types,
        /// e.g. MSSQL resolves only if that type was found by the scan.
        /// </summary>
        static Dictionary<string, string> DatabaseTypeAliases { get; } = new Dictionary<string, string>()
        {
            { "MSSQL", "Selmelio.Database.SqlDatabase" }
        };

        public static bool GetDatabase(this EnvironmentConfiguration env, bool isReadOnly, out Selmelio.Database.Database database, out string errorMessage)
        {
            if (env.DatabaseType.IsEmpty())
            {
                errorMessage = "No database type has been defined in database.jsonx";
                database = null;
                return false;
            }


            // The configured value is matched first as an exact full type name; only on a miss is
            // the alias table tried.
            if (!DatabaseTypes.TryGetValue(env.DatabaseType, out var databaseType))
            {
                if (!DatabaseTypeAliases.TryGetValue(env.DatabaseType, out var databaseTypeFullName))
                {
                    errorMessage = $"database Type {env.DatabaseType} defined in database.jsonx cannot be found in the list: {DatabaseTypes.Values.Select(i => i.FullName).Join(", ")}.";
                    database = null;
                    return false;
                }

                databaseType = DatabaseTypes.Values.FirstOrDefault(i => i.FullName == databaseTypeFullName);
                if (databaseType == null)
                {
                    errorMessage = "database Type " + env.DatabaseType + " defined in database.jsonx cannot be found via alias.";
                    database = null;
                    return false;
                }

            }
            try
            {
                // The type needs a public constructor taking the environment and a bool; a missing
                // one or a throwing constructor ends in the catch below.
                database = Activator.CreateInstance(databaseType, env, isReadOnly) as Database.Database;
            }
            catch (Exception ex)
            {
                errorMessage = "Error creating database object because " + ex.Message;
                database = null;
                return false;
            }
            // Reached when activation succeeded but the object is not a Database, since the as
            // cast yields null.
            if (database == null)
            {
                errorMessage = "Error creating database object because the object was activated, but couldn't bind to the interface";
                database = null;
                return false;
            }
            errorMessage = null;
            return true;
        }
    }
}

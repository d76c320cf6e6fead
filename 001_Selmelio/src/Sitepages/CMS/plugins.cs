/*
 * Discovers, loads and instantiates plugins for one website, and records which modules and
 * incompatible assemblies were seen. A static step loads each .dll in the application base
 * directory that is not yet known; the plugin list then scans all known assemblies for concrete
 * iPlugin types, activates each once with the website, and from that list derives the plugin
 * assemblies, a type table by full name and an Id lookup. These are all lazy, so the first read of
 * any of them triggers the scan. Start writes the module and incompatible-assembly lists back to
 * the environment configuration only when they differ, and returns the plugin count.
 */
using Selmelio.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Selmelio.Sitepages.CMS
{
    public class Plugins
    {
        /// <summary>
        /// Static, so turning scanning off applies to every Plugins instance, and it only matters
        /// if done before EnsureAllAssembliesLoaded has run.
        /// </summary>
        private static bool ScanForAssemblies = true;
        /// <summary>
        /// Plugins from the assembly with this name are left out of the module list written to
        /// configuration.
        /// </summary>
        private const string EngineAssemblyName = "Selmelio.Website";
        public static void DisableAssemblyScanning()
        {
            ScanForAssemblies = false;
        }
        public iWebsite WEBSITE { get; }
        /// <summary>
        /// Filled as a side effect of scanning for plugins, so it is only complete after All has
        /// been evaluated.
        /// </summary>
        private List<string> IncompatibleAssemblies { get; } = new List<string>();
        public Plugins(iWebsite website)
        {
            WEBSITE = website;

            // Each getter is stored behind a Lazy value and runs on the first read of its
            // property, not at construction.
            _Assemblies = ApplicationExtensions.GetLazy<Assembly[]>(AssembliesGetter);
            _All = ApplicationExtensions.GetLazy<iPlugin[]>(AllGetter);
            _BinFolder = ApplicationExtensions.GetLazy<string>(BinFolderGetter);
            // WEBSITE.SERVICE is only touched the first time something is logged.
            _Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => { return WEBSITE.SERVICE.GetLogger(this); });
            _Types = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, System.Type>>(TypesGetter);
            _Lookup = ApplicationExtensions.GetLazy<ConcurrentDictionary<int, iPlugin>>(LookupGetter);
        }
        /// <summary>
        /// Set before the loading loop, so a repeat call returns at once, also while a first call
        /// is still loading.
        /// </summary>
        static bool IsAllAssembliesLoaded = false;
        public static void EnsureAllAssembliesLoaded()
        {
            if (IsAllAssembliesLoaded)
            {
                return;
            }
            if (!ScanForAssemblies)
            {
                return;
            }
            IsAllAssembliesLoaded = true;
            var path = System.AppDomain.CurrentDomain.BaseDirectory;
            var directory_info = new System.IO.DirectoryInfo(path);



            foreach (var file in directory_info.EnumerateFiles().Where(f => f.Extension.ToLower() == ".dll"))
            {
                // The file name is lowercased and stripped of .dll, then compared with each known
                // assembly's ToName(); only unmatched files are loaded.
                if (!Selmelio.Core.AssemblyExtensions.Assemblies.Any(a => a.ToName() == file.Name.ToLower().StripTrailing(".dll")))
                {
                    try
                    {
                        Assembly.LoadFrom(file.FullName);
                    }
                    catch
                    {
                        // maybe not a dotnet dll
                    }
                }
            }
        }
        Lazy<Assembly[]> _Assemblies { get; }
        public Assembly[] Assemblies
        {
            get
            {
                return _Assemblies.Value;
            }
        }
        /// <summary>
        /// Assemblies that supplied at least one plugin, one entry each, in plugin order.
        /// </summary>
        Assembly[] AssembliesGetter()
        {
            return All.Select(p => p.GetType().Assembly).Distinct().ToArray();
        }
        Lazy<ConcurrentDictionary<string, System.Type>> _Types { get; }
        public System.Type[] Types
        {
            get
            {
                return _Types.Value.Values.ToArray();
            }
        }
        public System.Type[] TypesFor<T>()
        {
            return Types.TypesFor<T>();
        }
        /// <summary>
        /// Replaces the + that reflection uses for nested types with a dot, so Outer+Inner and
        /// Outer.Inner find the same entry.
        /// </summary>
        string NormalizeTypeName(string typeName)
        {
            return typeName.DoReplace("+", ".");
        }
        public bool GetType(string typeName, out System.Type type)
        {
            return _Types.Value.TryGetValue(NormalizeTypeName(typeName), out type);
        }
        /// <summary>
        /// Only types from plugin assemblies are indexed; the first type for a normalized name
        /// wins, so a nested type and a namespace type with the same dotted name collide.
        /// </summary>
        ConcurrentDictionary<string, System.Type> TypesGetter()
        {
            var dictionary = new ConcurrentDictionary<string, System.Type>();

            foreach (var type in Assemblies.SelectMany(a => a.GetAllTypes()))
            {
                dictionary.TryAdd(NormalizeTypeName(type.FullName), type);
            }
            return dictionary;
        }
        Lazy<ConcurrentDictionary<int, iPlugin>> _Lookup { get; }
        public ConcurrentDictionary<int, iPlugin> Lookup
        {
            get
            {
                return _Lookup.Value;
            }
        }
        /// <summary>
        /// If two plugins share an Id, the first in All keeps the slot and the other can't be
        /// reached through Lookup.
        /// </summary>
        ConcurrentDictionary<int, iPlugin> LookupGetter()
        {
            var lookup = new ConcurrentDictionary<int, iPlugin>();

            foreach (var plugin in All)
            {
                lookup.TryAdd(plugin.Id, plugin);
            }

            return lookup;
        }
        Lazy<iPlugin[]> _All { get; }
        public iPlugin[] All
        {
            get
            {
                return _All.Value;
            }
        }
        /// <summary>
        /// Loads the .dll files first so the scan sees them, then sorts by full name, which fixes
        /// activation order and the order of All.
        /// </summary>
        iPlugin[] AllGetter()
        {
            EnsureAllAssembliesLoaded();

            var types = FindPluginsFromAllAssemblies();

            var typesLoaded = new List<string>();

            var plugins = new List<iPlugin>();

            foreach (var type in types.OrderBy(t => t.FullName))
            {
                // disallow loading the plugin twice
                if (!typesLoaded.Contains(type.FullName))
                {
                    try
                    {
                        // A plugin needs a public constructor taking the website; one that throws
                        // or doesn't cast is logged and skipped while the rest still load.
                        var plugin = Activator.CreateInstance(type, WEBSITE) as iPlugin;
                        if (plugin != null)
                        {
                            plugins.Add(plugin);
                            typesLoaded.Add(type.FullName);
                        }
                        else
                        {
                            Logger.Important("Could not create instance of plugin. type=" + type.FullName);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Important("Error starting plugin... plugin=" + type.FullName + ", ex=" + ex.ToString());
                    }
                }
            }

            return plugins.ToArray();
        }
        /// <summary>
        /// Reading All inside the configuration step triggers the lazy chain, so the count returned
        /// is the number of plugins that activated.
        /// </summary>
        public int Start()
        {
            WriteConfigurationIfNecessary();

            return this.All.Length;
        }



        System.Type[] FindPluginsFromAllAssemblies()
        {
            var types = new List<System.Type>();
            foreach (var assembly in Selmelio.Core.AssemblyExtensions.Assemblies)
            {
                try
                {
                    foreach (var type in assembly.GetTypes().Where(t => t.HasInterface(typeof(iPlugin)) && !t.IsAbstract))
                    {
                        types.Add(type);
                    }
                }
                catch (ReflectionTypeLoadException reflectionTypeLoadException)
                {
                    // One entry is logged per loader error, then the whole assembly is marked
                    // incompatible and none of its plugins load, including types that did resolve.
                    foreach (var ex in reflectionTypeLoadException.LoaderExceptions)
                    {
                        Logger.Important("Error loading assembly. assembly=" + assembly.FullName + ", ex=" + ex.ToString());
                    }
                    IncompatibleAssemblies.Add(assembly.FullName);
                }
                catch (System.Exception ex)
                {
                    // Other errors are also kept on the website's exception list.
                    WEBSITE.Exceptions.Add(ex);

                    Logger.Important("Error loading assembly... assembly=" + assembly.FullName + ", ex=" + ex.Message + ", extype=" + ex.GetType().FullName);
                    IncompatibleAssemblies.Add(assembly.FullName);
                }
            }
            return types.ToArray();
        }

        Lazy<string> _BinFolder { get; }
        string BinFolder
        {
            get
            {
                return _BinFolder.Value;
            }
        }
        string BinFolderGetter()
        {
            return System.IO.Path.Combine(WEBSITE.CONTEXT.ROOT, @"..\").StripTrailing("\\");
        }

        Lazy<ConsoleLogger> _Logger { get; }
        ConsoleLogger Logger
        {
            get
            {
                return _Logger.Value;
            }
        }

        void WriteConfigurationIfNecessary()
        {
            var modules = new List<string>();

            // Collects the namespace of each plugin type outside the engine assembly; several
            // plugins in one namespace add it more than once.
            foreach (var type in All.Select(p => p.GetType()).ToArray())
            {
                if (type.Assembly.GetName().Name != EngineAssemblyName)
                {
                    modules.Add(type.Namespace);
                }
            }

            var data = modules.OrderBy(p => p).ToArray();

            // The configuration is rewritten only if the module or incompatible list changed, so
            // an unchanged start writes nothing.
            var hasChanged = false;
            if (WEBSITE.ENVIRONMENT.Modules == null)
            {
                WEBSITE.ENVIRONMENT.Modules = data;
                hasChanged = true;
            }
            else
            {
                // Lists are compared as hashed comma-joined strings, so order matters, e.g. a,b
                // and b,a count as a change.
                var modulesString = data.Join(",");
                var environmentString = WEBSITE.ENVIRONMENT.Modules.Join(",");

                var modulesMd5 = modulesString.ToMD5();
                var environmentMd5 = environmentString.ToMD5();

                if (modulesMd5 != environmentMd5)
                {
                    WEBSITE.ENVIRONMENT.Modules = data;
                    hasChanged = true;
                }
            }

            // Duplicates are removed and names sorted so scan order alone does not register as a
            // change.
            var incompatibleAssemblies = IncompatibleAssemblies.Distinct().OrderBy(a => a).ToArray();

            if (WEBSITE.ENVIRONMENT.IncompatibleAssemblies == null)
            {
                WEBSITE.ENVIRONMENT.IncompatibleAssemblies = incompatibleAssemblies;
                hasChanged = true;
            }
            else
            {
                var incompatibleAssembliesString = incompatibleAssemblies.Join(",");
                var environmentString = WEBSITE.ENVIRONMENT.IncompatibleAssemblies.Join(",");

                var incompatibleAssembliesMd5 = incompatibleAssembliesString.ToMD5();
                var environmentMd5 = environmentString.ToMD5();

                if (incompatibleAssembliesMd5 != environmentMd5)
                {
                    WEBSITE.ENVIRONMENT.IncompatibleAssemblies = incompatibleAssemblies;
                    hasChanged = true;
                }
            }

            if (hasChanged)
            {
                // One write covers both lists.
                WEBSITE.ENVIRONMENT.Write(WEBSITE.CONTEXT);
            }
        }

        /// <summary>
        /// Activates every type TypesFor&lt;T&gt; yields from the plugin type table, passing the
        /// website; types that throw or don't cast to T are logged and left out.
        /// </summary>
        public T[] Create<T>() where T : class
        {
            var list = new List<T>();

            foreach (var type in this.TypesFor<T>())
            {
                try
                {
                    var theObj = Activator.CreateInstance(type, WEBSITE) as T;
                    if (theObj == null)
                    {
                        Logger.Important("Error activating " + type.FullName + " because it wouldn't cast");
                    }
                    else
                    {
                        list.Add(theObj);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Important("Error activating " + type.FullName + " because " + ex.Message);
                }
            }
            return list.ToArray();
        }
    }
}

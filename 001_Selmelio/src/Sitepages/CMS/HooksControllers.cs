/*
 * Discovers WebsiteHooks types from the website's plugins, creates one instance of each, and
 * collects their Hook-marked methods into lists keyed by hook type, so that Trigger can run them
 * for an event. Start does discovery once, under a lock, then drops hooks that the website's
 * emitters reject. OnStartup needs Start to have run first, because Instances is filled only
 * there; it calls each instance's startup methods, triggers the initialize events, then calls the
 * delayed startup methods. Trigger awaits hooks one at a time in list order and records any
 * failure without stopping the rest.
 */
namespace Selmelio.Sitepages.CMS
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Concurrent;
    using System.Data.Common;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using System.Collections.Generic;

    public class HooksControllers
    {
        /// <summary>
        /// When true, Trigger logs every hook before invoking it. The property is static, so it
        /// applies to all websites.
        /// </summary>
        public static bool IsDebugEnabled { get; set; } = false;

        private bool IsStarted { get; set; }
        private Website WEBSITE { get; }
        private ConcurrentDictionary<string, List<Hook>> Hooks { get; } = new ConcurrentDictionary<string, List<Hook>>();
        private ConcurrentDictionary<string, WebsiteHooks> Instances { get; } = new ConcurrentDictionary<string, WebsiteHooks>();

        internal HooksControllers(Website website)
        {
            WEBSITE = website;
            // Type discovery is deferred until Types is first read, which in this class happens
            // inside Start.
            _Types = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, Type>>(TypesGetter);
            _Logger = WEBSITE.GetConsoleLogger(this);
        }

        private static readonly Type HookAttribute = typeof(HookAttribute);
        private static readonly Type StartupAttribute = typeof(OnStartupAttribute);
        private static readonly Type StartupDelayedAttribute = typeof(OnStartupDelayedAttribute);

        private Lazy<ConcurrentDictionary<string, Type>> _Types { get; }

        private ConcurrentDictionary<string, Type> Types { get { return _Types.Value; } }

        /// <summary>
        /// Keyed by full name; TryAdd keeps the first type when two share a full name.
        /// </summary>
        private ConcurrentDictionary<string, Type> TypesGetter()
        {
            var results = new ConcurrentDictionary<string, Type>();
            foreach (var item in WEBSITE.Plugins.TypesFor<WebsiteHooks>())
            {
                results.TryAdd(item.FullName, item);
            }
            return results;
        }

        private Lazy<ConsoleLogger> _Logger { get; }

        private ConsoleLogger Logger { get { return _Logger.Value; } }

        private object StartLocker = new object();

        /// <summary>
        /// An unknown type returns without doing any work. Each hook is awaited before the next
        /// starts, so a slow hook delays the ones after it. An ArgumentException gets its own
        /// "invalid parameters" log line that includes ex.Data as JSON.
        /// </summary>
        public async Task Trigger(string type, object data)
        {
            if (!Hooks.TryGetValue(type, out var hook))
            {
                return;
            }
            foreach (Hook item in hook)
            {
                if (HooksControllers.IsDebugEnabled)
                {
                    Logger.Important($"Invoking Hook: type={type}, instance={item.Instance.GetType().FullName}, method={item.Method.Name}");
                }
                try
                {
                    await item.Invoke(data);
                }
                catch (ThreadAbortException)
                {
                    // do not care
                }
                catch (ArgumentException ex)
                {
                    WEBSITE.Exceptions.Add(ex);
                    Logger.Important("Invalid Hook Parameters: " + item.Name + ", type=" + item.Type + ", instance=" + item.Instance.GetType().FullName + ", data=" + JsonConvert.SerializeObject(ex.Data, Formatting.Indented) + ", ex=" + ex.ToString());
                }
                catch (Exception ex)
                {
                    WEBSITE.Exceptions.Add(ex);
                    Logger.Important("Error in hook: " + item.Name + ", type=" + item.Type + ", instance=" + item.Instance.GetType().FullName + ", ex=" + ex.ToString());
                }
            }
        }

        private void AddAllPluginInstances()
        {
            foreach (Type type in Types.Values.ToArray())
            {
                AddInstance(type);
            }
        }

        /// <summary>
        /// A type already in Instances is skipped, so each full name is activated once. The type
        /// needs a constructor that takes the website; if that constructor fails, the failure is
        /// logged and no instance is stored.
        /// </summary>
        private void AddInstance(Type type)
        {
            if (Instances.ContainsKey(type.FullName))
            {
                Logger.Important("Did not add instance " + type.FullName + " because it was already activated.");
                return;
            }
            try
            {
                var webobj = Activator.CreateInstance(type, new object[] { WEBSITE }) as WebsiteHooks;
                Instances.TryAdd(type.FullName, webobj);
                AddHooksIn(webobj);
            }
            catch (Exception ex)
            {
                Logger.Important($"Error instantiating WebsiteHooks instance {type.FullName} because {ex.Message}.");
            }
        }

        /// <summary>
        /// Hook.From turns each method marked with HookAttribute into a Hook, and Add drops any
        /// null result. Only methods declared on the instance's own class are seen.
        /// </summary>
        internal void AddHooksIn(object instance)
        {
            var type = instance.GetType();
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.IsDefined(HookAttribute, false));
            foreach (var methodInfo in methods)
            {
                Add(Selmelio.Sitepages.CMS.Hook.From(WEBSITE, instance, methodInfo));
            }
        }

        /// <summary>
        /// Plain startup methods run first, then the "website-initialize" and
        /// "website-initialize-after" events, so delayed startup methods run only after both
        /// events' hooks have finished.
        /// </summary>
        internal async Task OnStartup()
        {
            foreach (var instance in Instances.Values.ToArray())
            {
                CallStartupsIn(instance);
            }
            await Trigger(WebsiteHooks.Hooks.Startup, new object());
            await Trigger("website-initialize-after", new object());
            foreach (var instance in Instances.Values.ToArray())
            {
                CallStartupsDelayedIn(instance);
            }
        }

        /// <summary>
        /// Methods are invoked with no arguments, so only parameterless ones succeed. Each failure
        /// is recorded and logged together with the inner exception's message, which is where
        /// MethodInfo.Invoke puts an exception thrown by the method itself.
        /// </summary>
        private void CallStartupsIn(WebsiteHooks instance)
        {
            var type = instance.GetType();
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.IsDefined(StartupAttribute, false));
            foreach (var methodInfo in methods)
            {
                try
                {
                    methodInfo.Invoke(instance, new object[0]);
                }
                catch (Exception ex)
                {
                    WEBSITE.Exceptions.Add(ex);
                    Logger.Important($"Error firing Startup method {type.FullName}.{methodInfo.Name} because {ex.Message}, {ex.InnerException?.Message}");
                }
            }
        }

        /// <summary>
        /// Same handling as CallStartupsIn, but for methods marked OnStartupDelayed.
        /// </summary>
        private void CallStartupsDelayedIn(WebsiteHooks instance)
        {
            var type = instance.GetType();
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.IsDefined(StartupDelayedAttribute, false));
            foreach (var methodInfo in methods)
            {
                try
                {
                    methodInfo.Invoke(instance, new object[0]);
                }
                catch (Exception ex)
                {
                    WEBSITE.Exceptions.Add(ex);
                    Logger.Important($"Error firing Startup delayed method {type.FullName}.{methodInfo.Name} because {ex.Message}, {ex.InnerException?.Message}");
                }
            }
        }

        public void AddController(string name, iHooksController controller)
        {
        }

        /// <summary>
        /// Appends to the list for the hook's Type, creating that list on first use; null hooks are
        /// ignored.
        /// </summary>
        private void Add(Hook hook)
        {
            if (hook == null)
            {
                return;
            }
            if (Hooks.TryGetValue(hook.Type, out var list))
            {
                list.Add(hook);
                return;
            }
            Hooks.TryAdd(hook.Type, new List<Hook>() { hook });
        }

        /// <summary>
        /// The unlocked check is a fast path, and the second check under StartLocker lets only one
        /// caller do the work. IsStarted is set before discovery, so a nested Start call during
        /// discovery returns at once.
        /// </summary>
        public void Start()
        {
            if (IsStarted)
            {
                return;
            }
            lock (StartLocker)
            {
                if (IsStarted)
                {
                    return;
                }
                IsStarted = true;
                AddAllPluginInstances();
                // Iterates copies so that Remove can run on the live lists. A hook is removed when
                // it is null or when Emitters.IsValid returns false. Hooks added after Start are
                // not checked.
                foreach (var hooks in Hooks.Values.ToArray())
                {
                    foreach (var hook in hooks.ToArray())
                    {
                        if (hook == null || !WEBSITE.Emitters.IsValid(hook))
                        {
                            hooks.Remove(hook);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Central application object that owns the CMS subsystems. The constructor stores the instance in
 * a static property and sets up most subsystems as lazies created on first access. It also creates
 * the hooks controller and logger at once, registers virtual directories and hooks database item
 * creation. Start runs once under a lock: it starts plugins, resource controllers, hooks and model
 * views, then runs the queued ready callbacks and the hooks' startup task. Flush and Shutdown
 * write out the database and the action queue before the shutdown manager stops the site.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// Note for web developers that run .NET Core applications with their own Main Method:
    /// Call Start() in your Main Method and you are ready to go!
    ///     website.Start();
    /// </summary>

    [JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn, ItemReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore, ItemIsReference = true)]
    [HookEmitter("website-initialize", typeof(object))]
    [HookEmitter("website-initialize-after", typeof(object))]
    public class Website : iWebsite, IDisposable
    {
        /// <summary>
        /// Both factories construct the site and await Start before returning it; this one takes
        /// its environment and logging-server URL from the given settings.
        /// </summary>
        public static async Task<Website> CreateInstance(iContext context, SolriVanSettings solriVanSettings)
        {
            var website = new Website(context, solriVanSettings.ToEnvironmentConfiguration(), solriVanSettings.LoggingServerUrl);
            await website.Start();
            return website;
        }
        /// <summary>
        /// Takes the environment configuration from the context and passes an empty logging-server
        /// URL.
        /// </summary>
        public static async Task<Website> CreateInstance(iContext context)
        {
            var website = new Website(context, context.Instantiate(), string.Empty);
            await website.Start();
            return website;
        }
        public static System.Action<Action> WithStoppedSite { get; set; }
        /// <summary>
        /// Every constructed Website overwrites this, so it refers to the most recent one.
        /// </summary>
        public static Website INSTANCE { get; private set; }
        static bool _IsCronJob;

        #region Management methods

        public static bool IsCronJob()
        {
            return _IsCronJob;
        }
        /// <summary>
        /// Sets the process-wide flag and returns true, the value of the assignment.
        /// </summary>
        public static bool SetAsCronJob()
        {
            return _IsCronJob = true;
        }
        private object StartLocker = new object();
        /// <summary>
        /// Holds callbacks registered through OnReady; BroadcastReady runs them but never dequeues
        /// them.
        /// </summary>
        private ConcurrentQueue<Action> OnReadyCallbacks { get; } = new ConcurrentQueue<Action>();
        private Website(iContext context, EnvironmentConfiguration env, string loggingServerUrl)
        {
            // INSTANCE is set before any subsystem exists, so code that reads it during
            // construction sees a partly built site.
            INSTANCE = this;
            CONTEXT = context;
            ENVIRONMENT = env;
            _Databases = ApplicationExtensions.GetLazy(() => new WebsiteDatabases(this));
            _Exceptions = ApplicationExtensions.GetLazy(() => new Exceptions(this));
            _Service = ApplicationExtensions.GetLazy<iService>(() => new Service(this, loggingServerUrl));
            _Datastores = ApplicationExtensions.GetLazy(() => new Datastores(this));
            _Resources = ApplicationExtensions.GetLazy(() => new WebsiteResources(this));
            _Settings = ApplicationExtensions.GetLazy<WebsiteSettings>(SettingsGetter);
            _Emitters = ApplicationExtensions.GetLazy(() => new HookEmitters(this));
            _ActionQueue = ApplicationExtensions.GetLazy(() => new ActionQueue(this));
            _Jobbers = ApplicationExtensions.GetLazy(() => new WebsiteCronJobbers(this));
            _Config = ApplicationExtensions.GetLazy(() => new Config(this));
            _CronJobs = ApplicationExtensions.GetLazy(() => new CronJobs(this));
            _Properties = ApplicationExtensions.GetLazy(() => new WebsiteProperties(this));
            _RequestContexts = ApplicationExtensions.GetLazy(() => new RequestContexts(this));
            _Plugins = ApplicationExtensions.GetLazy(() => new Plugins(this));
            _ModelViews = ApplicationExtensions.GetLazy(() => new ModelViewsCollection(this));
            HOOKS = new HooksControllers(this);
            // Reading SERVICE here forces the service lazy to be created at once, so its
            // initialiser must be assigned above this line.
            Logger = SERVICE.GetLogger(this);
            PopulateVirtualDirectories();
            SolriVanAPIServer.CurlClientAdapter.Use();
            // Each DbItems collection created from now on gets a datastore registered under its
            // lowercased table name; the null-conditional call tolerates GetOrCreate returning
            // null.
            Selmelio.Database.Collections.DbItems.Hooks.OnInstantiated.Add(dbItems =>
            {
                Datastores.GetOrCreate(dbItems.Table.Name.ToLower())
                          ?.AsDbItems();
            });
            // Proxy mode is a static switch on WebsiteRequest, so it affects the whole process.
            if (ENVIRONMENT.IsBehindProxy)
            {
                WebsiteRequest.IsProxyModeEnabled = true;
            }
        }
        public bool IsShuttingDown => ShutdownManager.IsShuttingDown;
        #endregion
        public iContext CONTEXT { get; }
        public iFileSystem FILESYSTEM => CONTEXT.FileSystem;
        public Database.Database DATABASE => Databases.Primary.Database;
        private Lazy<WebsiteDatabases> _Databases { get; }
        public WebsiteDatabases Databases => _Databases.Value;
        private Lazy<WebsiteResources> _Resources { get; }
        public WebsiteResources RESOURCES => _Resources.Value;
        private Lazy<iService> _Service { get; }
        public iService SERVICE => _Service.Value;
        private Lazy<Datastores> _Datastores { get; }
        public Datastores Datastores => _Datastores.Value;
        public EnvironmentConfiguration ENVIRONMENT { get; }
        private Lazy<WebsiteSettings> _Settings { get; }
        public WebsiteSettings Settings => _Settings.Value;
        /// <summary>
        /// Settings are built from the item FirstOrCreate returns from the "admin-system"
        /// datastore.
        /// </summary>
        private WebsiteSettings SettingsGetter()
        {
            return new WebsiteSettings(Datastores.GetOrCreate("admin-system").Items.FirstOrCreate());
        }
        private Lazy<HookEmitters> _Emitters { get; }
        internal HookEmitters Emitters => _Emitters.Value;
        private Lazy<ActionQueue> _ActionQueue { get; }
        public ActionQueue ActionQueue => _ActionQueue.Value;
        private Lazy<Exceptions> _Exceptions { get; }
        public Exceptions Exceptions => _Exceptions.Value;
        #region IDisposable Support
        /// <summary>
        /// The database is flushed before the action queue.
        /// </summary>
        public void Flush()
        {
            DATABASE.Flush();
            ActionQueue.Flush();
        }
        public void Shutdown()
        {
            Flush();
            ShutdownManager.Shutdown();
            System.Console.WriteLine("Exiting...");
        }
        private bool disposedValue;
        /// <summary>
        /// ShutdownManager.Shutdown runs on every call, even after disposal. On the first call with
        /// disposing true, Shutdown flushes and then invokes it again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ShutdownManager.Shutdown();
            if (!disposedValue)
            {
                if (disposing)
                {
                    Shutdown();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        bool IsStarted;

        /// <summary>
        /// Uses double-checked locking: the outer check skips the lock once the site has started,
        /// and the inner check stops a thread that waited on the lock. IsStarted is set before the
        /// subsystems start, so any other call returns at once without awaiting the ready
        /// broadcast.
        /// </summary>
        public async Task Start()
        {
            if (IsStarted)
            {
                return;
            }
            lock(StartLocker)
            {
                if (IsStarted)
                {
                    return;
                }
                IsStarted = true;
                Plugins.Start();
                RESOURCES.Controllers.Start();
                HOOKS.Start();
                _ModelViews.Value.Start();
            }
            // Runs outside the lock because it awaits, and only the call that performed the start
            // reaches it.
            await BroadcastReady();
        }
        private Lazy<ModelViewsCollection> _ModelViews { get; }
        internal ModelViewsCollection ModelViews => _ModelViews.Value;
        /// <summary>
        /// Callbacks queued after Start has broadcast are not run by this instance.
        /// </summary>
        public void OnReady(Action action)
        {
            OnReadyCallbacks.Enqueue(action);
        }
        public iLogger GetLogger(object sender)
        {
            return SERVICE.GetLogger(sender);
        }
        private Lazy<Plugins> _Plugins { get; }
        public Plugins Plugins => _Plugins.Value;

        private Lazy<Config> _Config { get; }
        public Config Config => _Config.Value;
        private Lazy<CronJobs> _CronJobs { get; }
        public CronJobs CRONJOBS => _CronJobs.Value;
        private Lazy<WebsiteProperties> _Properties { get; }
        public WebsiteProperties PROPERTIES => _Properties.Value;
        private Lazy<WebsiteCronJobbers> _Jobbers { get; }
        public WebsiteCronJobbers JOBBERS => _Jobbers.Value;
        private Lazy<RequestContexts> _RequestContexts { get; }
        public RequestContexts RequestContexts => _RequestContexts.Value;
        private ConsoleLogger Logger { get; }
        public HooksControllers HOOKS { get; }
        /// <summary>
        /// Runs the queued callbacks in order and logs and swallows each exception, so one failure
        /// does not stop the rest. It then returns the hooks' startup task for Start to await.
        /// </summary>
        private Task BroadcastReady()
        {
            foreach (var callback in OnReadyCallbacks)
            {
                try
                {
                    callback();
                }
                catch (Exception ex)
                {
                    Logger.Important("Error in OnReadyCallback ex=" + ex.ToString());
                }
            }
            return HOOKS.OnStartup();
        }
        /// <summary>
        /// Registers each configured virtual directory on the context, keyed by its public path.
        /// </summary>
        private void PopulateVirtualDirectories()
        {
            foreach (var dir in ENVIRONMENT.VirtualDirectories)
            {
                CONTEXT.VirtualDirectories.Set(dir.PublicPath, dir);
            }
        }
    }
}

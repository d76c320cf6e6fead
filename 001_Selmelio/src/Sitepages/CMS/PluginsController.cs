/*
 * Base classes for plugins and hook holders tied to one website. Plugin creates its logger, hooks
 * controller, resource controller and numeric id lazily. In its constructor it registers
 * OnWebsiteReady with the website and OnFirstRun with the first-run hooks, so a subclass only
 * needs to override those methods. WebsiteHooks keeps the website and a lazy logger, and names the
 * event types used as Trigger keys.
 */
namespace Selmelio.Sitepages.CMS
{
    using System;
    using System.Collections.Concurrent;

    public abstract class Plugin : iPlugin
    {
        public iWebsite WEBSITE { get; }

        public Plugin(iWebsite website)
        {
            WEBSITE = website;
            _Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => WEBSITE.SERVICE.GetLogger(this));
            // Each getter runs once, on first access to its property. The default getters return
            // null, and the Lazy then keeps that null.
            _HooksController = ApplicationExtensions.GetLazy<iHooksController>(HooksControllerGetter);
            _ResourceController = ApplicationExtensions.GetLazy<iResourceController>(ResourceControllerGetter);
            _Id = ApplicationExtensions.GetLazy<int>(IdGetter);
            WEBSITE.OnReady(OnWebsiteReady);
            // These virtual methods are bound from the base constructor, so the delegates already
            // point at a subclass's overrides.
            FirstRun.Hooks.OnFirstRun.Add(OnFirstRun);
        }

        public virtual void OnFirstRun()
        {
        }

        public virtual void OnWebsiteReady()
        {
        }

        private Lazy<iHooksController> _HooksController { get; }

        public iHooksController HooksController { get { return _HooksController.Value; } }

        private Lazy<iResourceController> _ResourceController { get; }

        public iResourceController ResourceController { get { return _ResourceController.Value; } }

        public virtual iHooksController HooksControllerGetter()
        {
            return null;
        }

        public virtual iResourceController ResourceControllerGetter()
        {
            return null;
        }

        public void AddHooksController()
        {
        }

        public void AddResourceController()
        {
        }

        private Lazy<ConsoleLogger> _Logger { get; }

        public ConsoleLogger Logger { get { return _Logger.Value; } }

        public string Name { get { return GetType().FullName; } }

        private Lazy<int> _Id { get; }

        public int Id { get { return _Id.Value; } }

        /// <summary>
        /// Sums the character codes of the full type name; for the name "A.B" that is 65 + 46 + 66
        /// = 177. Names made of the same characters in any order get the same Id.
        /// </summary>
        private int IdGetter()
        {
            var result = 0;
            var name = this.Name;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                result += c;
            }
            return result;
        }
    }

    public abstract class WebsiteHooks : iWebsiteHooks
    {
        public iWebsite WEBSITE { get; }

        public WebsiteHooks(iWebsite website)
        {
            WEBSITE = website;
            _Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => WEBSITE.SERVICE.GetLogger(this));
            this.WireUpHooks();
        }

        private System.Lazy<ConsoleLogger> _Logger { get; }

        public ConsoleLogger Logger { get { return _Logger.Value; } }

        /// <summary>
        /// Event type names passed to Trigger; Startup is the one that OnStartup raises.
        /// </summary>
        public static class Hooks
        {
            public const string Startup = "website-initialize";
            public const string DatastoreItemDeleteRequest = "delete";
            public const string DatastoreItemUpdateRequest = "item-update";
            public const string DatastoreItemUpdateRequestBefore = "item-update-before";
            public const string SettingsEditor = "edit-settings";
            public const string Editor = "edit";
            public const string SolriVanRequestConnector = "connector";
            public const string SolriVanSlider = "cms-slider";
            public const string CssStyleOverrideWriter = "style-overrides";
            public const string JavascriptBuilder = "pages3-javascript-builder";
            public const string HeadTagBuilder = "pages3-head-tag-builder";
        }
    }
}

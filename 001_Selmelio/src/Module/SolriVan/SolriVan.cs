using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// The back office of a website: its users, roles, groups, rights and permissions, its
    /// sessions, its control panel (the slider), its editors and field types, and its pages (the
    /// sign-in page and the main page). There is one per website, reached through
    /// WEBSITE.SolriVanAPI() or WEBSITE.ArgyleFoxAPI().
    /// </summary>
    public abstract class SolriVan
    {
        protected SolriVan(iWebsite website)
        {
            WEBSITE = website;

            _Users = ApplicationExtensions.GetLazy(() => new Users(this));
            _Roles = ApplicationExtensions.GetLazy(() => new Roles(this));
            _Groups = ApplicationExtensions.GetLazy(() => new Groups(this));
            _Rights = ApplicationExtensions.GetLazy(() => new Rights(this));
            _Permissions = ApplicationExtensions.GetLazy(() => new Permissions(this));
            _Settings = ApplicationExtensions.GetLazy(SettingsGetter);
            _Fields = ApplicationExtensions.GetLazy(() => new DatastoresFields(this));
            _FieldTypes = ApplicationExtensions.GetLazy(() => new DatastoreFieldTypes(WEBSITE));
            _GlobalActions = ApplicationExtensions.GetLazy(() => new GlobalActions(this));
            _ItemActions = ApplicationExtensions.GetLazy(() => new ItemActionsRegistry(this));
            _DatastoreDatas = ApplicationExtensions.GetLazy(() => new DatastoreDatas(this));
            _Connector = ApplicationExtensions.GetLazy(() => new Connector(this));
            _Index = ApplicationExtensions.GetLazy(() => new IndexPage(this));
            _ToolWindows = ApplicationExtensions.GetLazy(() => new ToolWindows(this));
            _RequestContext = ApplicationExtensions.GetLazy(() => new ArgyleFoxRequestContext(WEBSITE));
            _Utils = ApplicationExtensions.GetLazy(() => new Utils(this));
        }

        public iWebsite WEBSITE { get; }

        #region Users, Roles, Groups, Rights and Permissions

        private Lazy<Users> _Users { get; }
        public Users Users => _Users.Value;

        private Lazy<Roles> _Roles { get; }
        public Roles Roles => _Roles.Value;

        private Lazy<Groups> _Groups { get; }
        public Groups Groups => _Groups.Value;

        private Lazy<Rights> _Rights { get; }
        public Rights Rights => _Rights.Value;

        private Lazy<Permissions> _Permissions { get; }
        public Permissions Permissions => _Permissions.Value;

        #endregion

        #region Settings

        private Lazy<Settings> _Settings { get; }
        public Settings Settings => _Settings.Value;

        /// <summary>
        /// The settings are the one item of their datastore, created on first use.
        /// </summary>
        private Settings SettingsGetter()
        {
            var datastore = WEBSITE.Datastores.GetOrCreate(Settings.Spid);
            return new Settings(this, datastore.Items.FirstOrCreate());
        }

        #endregion

        #region Control panel and editors

        /// <summary>
        /// The control panel (the slider) and its groups, panels and buttons.
        /// </summary>
        public abstract Sliders Sliders { get; }

        /// <summary>
        /// The registered editor providers.
        /// </summary>
        public abstract EditorProviders EditorProviders { get; }

        private Lazy<DatastoresFields> _Fields { get; }
        public DatastoresFields Fields => _Fields.Value;

        private Lazy<DatastoreFieldTypes> _FieldTypes { get; }
        public DatastoreFieldTypes FieldTypes => _FieldTypes.Value;

        private Lazy<GlobalActions> _GlobalActions { get; }
        public GlobalActions GlobalActions => _GlobalActions.Value;

        private Lazy<ItemActionsRegistry> _ItemActions { get; }
        public ItemActionsRegistry ItemActions => _ItemActions.Value;

        private Lazy<DatastoreDatas> _DatastoreDatas { get; }
        public DatastoreDatas DatastoreDatas => _DatastoreDatas.Value;

        private Lazy<Connector> _Connector { get; }
        public Connector Connector => _Connector.Value;

        private Lazy<ToolWindows> _ToolWindows { get; }
        public ToolWindows ToolWindows => _ToolWindows.Value;

        private Lazy<Utils> _Utils { get; }
        public Utils Utils => _Utils.Value;

        #endregion

        #region Pages

        private Lazy<IndexPage> _Index { get; }

        /// <summary>
        /// The main page of the back office.
        /// </summary>
        public IndexPage Index => _Index.Value;

        private Lazy<ArgyleFoxRequestContext> _RequestContext { get; }

        /// <summary>
        /// Hands HTTP requests to back-office requests of this website.
        /// </summary>
        public ArgyleFoxRequestContext RequestContext => _RequestContext.Value;

        public const string LoginPageTitle = "Sign In";

        /// <summary>
        /// The sign-in page: its template with the title, the stylesheet, the script, the logo and
        /// the icon filled in.
        /// </summary>
        public string GetLoginPage()
        {
            return WEBSITE.RESOURCES.Text(RESOURCES.Templates_login_html)
                .ReplacePlaceholder("title", LoginPageTitle)
                .ReplacePlaceholder("css", "/remote/?action=" + Hooks.LoginPageCssAction)
                .ReplacePlaceholder("js", "/remote/?action=" + Hooks.LoginPageJsAction)
                .ReplacePlaceholder("logo", ResourceController.LogoUrl)
                .ReplacePlaceholder("favicon", ResourceController.FavIconUrl);
        }

        public string GetLoginCss()
        {
            return WEBSITE.RESOURCES.Text(RESOURCES.Login_login_css);
        }

        public string GetLoginJs()
        {
            return WEBSITE.RESOURCES.Text(RESOURCES.Login_login_jssx);
        }

        public byte[] GetLoginLogo()
        {
            return WEBSITE.RESOURCES.Binary(RESOURCES.Login_logo_png);
        }

        public byte[] GetFavIcon()
        {
            return WEBSITE.RESOURCES.Binary(RESOURCES.Images_favicon_ico);
        }

        #endregion

        #region Sign out and restart

        /// <summary>
        /// Ends the session of the request.
        /// </summary>
        public void Logout(ArgyleFoxRequest req)
        {
            Users.Sessions.Logout(req);

            req["result"] = true;
        }

        /// <summary>
        /// Rebuilds the control panel and asks the service to restart the live website, which
        /// clears every cache.
        /// </summary>
        public void Restart(ArgyleFoxRequest req)
        {
            ConsoleLogger.Important(WEBSITE, GetType(), req.Session.User.Name + " restarted the website");

            Sliders.DeDupe(null);

            if (!WEBSITE.SERVICE.Run("site-restart-live", out var errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return;
            }

            req.AddToastResponse("The website is restarting.");
        }

        #endregion
    }

    /// <summary>
    /// The back office of a website, under its former name.
    /// </summary>
    public class ArgyleFox : SolriVan
    {
        public ArgyleFox(iWebsite website) : base(website)
        {
            _Sliders = ApplicationExtensions.GetLazy(() => new Sliders(this));
            _EditorProviders = ApplicationExtensions.GetLazy(() => new EditorProviders(this));
        }

        private Lazy<Sliders> _Sliders { get; }
        public override Sliders Sliders => _Sliders.Value;

        private Lazy<EditorProviders> _EditorProviders { get; }
        public override EditorProviders EditorProviders => _EditorProviders.Value;
    }

    public static partial class APIExtensions
    {
        /// <summary>
        /// The back office of the website.
        /// </summary>
        public static ArgyleFox SolriVanAPI(this iWebsite website)
        {
            return website.ArgyleFoxAPI();
        }
    }
}

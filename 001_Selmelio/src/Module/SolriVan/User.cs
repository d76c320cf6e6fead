/*
 * Holds the back-office user account, its password and its sign-in, with every value kept in the
 * user's DatastoreItem fields. User exposes those fields and builds its related collections
 * (roles, rights, groups, sessions, sign-in records, blocked addresses and password) on first use.
 * Users finds accounts by email and runs the sign-in: credentials are checked, then CanLogin, then
 * a session and a login record are created. UserPassword and UserPasswordReset share the user's
 * data keys for the hash, the change-required flag and the reset code. User.Model applies the
 * password, roles and rights only after the account item has been created or updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Emails;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// A back-office user account. It signs in with its email address and password; its roles,
    /// rights and groups decide what it may see and do.
    /// </summary>
    public class User : OfItem, IEditable
    {
        /// <summary>
        /// Store id of user items. The Users collection is opened on it, and the editor binds its
        /// fields to it together with the user's Id.
        /// </summary>
        public const string Spid = "system-users";

        /// <summary>
        /// Each related collection is wrapped in a Lazy, so nothing is looked up or built until its
        /// property is first read. Constructing many users therefore costs no link or session
        /// queries.
        /// </summary>
        public User(DatastoreItem datastoreItem) : base(datastoreItem)
        {
            _Contacts = ApplicationExtensions.GetLazy(() => new UserContact(this));
            // Roles, rights and groups are read through the Users link tables, with the user's Id
            // as the owning side. The target collections are passed as getters, so API.Roles and
            // the others are resolved only when the links are built.
            _Roles = ApplicationExtensions.GetLazy(() => new LinkedItems<Role, UserRole>(API.Users.RoleLinks, () => API.Roles, Id, true));
            _Rights = ApplicationExtensions.GetLazy(() => new LinkedItems<Right, UserRight>(API.Users.RightLinks, () => API.Rights, Id, true));
            _Groups = ApplicationExtensions.GetLazy(() => new LinkedItems<Group, UserGroup>(API.Users.GroupLinks, () => API.Groups, Id, true));
            _Logins = ApplicationExtensions.GetLazy(() => new UserLogins(this));
            _FailedLogins = ApplicationExtensions.GetLazy(() => new UserFailedLogins(this));
            _BlockedIpAddresses = ApplicationExtensions.GetLazy(() => new UserBlockedIpAddresses(this));
            _Sessions = ApplicationExtensions.GetLazy(() => new UserSessions(this));
            _Password = ApplicationExtensions.GetLazy(() => new UserPassword(this));
        }

        /// <summary>
        /// Resolved from WEBSITE on each read rather than stored, so the user always uses the
        /// website's current SolriVan API.
        /// </summary>
        public SolriVan API => WEBSITE.SolriVanAPI();

        #region Profile

        /// <summary>
        /// The full name, or the email address when no name is set.
        /// </summary>
        public override string Name => (FirstName + " " + LastName).Trim().OrDefault(Email);

        /// <summary>
        /// Users.ByEmail indexes users on this value in lower case, so sign-in matches it whatever
        /// case was stored.
        /// </summary>
        public string Email => Data.Get("email");
        public string FirstName => Data.Get("firstname");
        public string LastName => Data.Get("lastname");
        public string Image => Data.Get("image");

        public UIThemes? UITheme
        {
            get
            {
                // An empty value, or one that names no UIThemes member, reads as null. A stored
                // name in any letter case parses.
                var value = Data.Get("uitheme");
                if (value.IsEmpty())
                    return null;
                if (Enum.TryParse<UIThemes>(value, true, out var theme))
                    return theme;
                return null;
            }
        }

        /// <summary>
        /// Stored as its opposite, "isliveviewdisabled"; unset reads as null.
        /// </summary>
        public bool? IsLiveViewEnabled
        {
            get
            {
                // The stored flag is negated on read, so a stored true means live view is off.
                // GetMyProfileInput shows null as enabled.
                var value = Data.Get("isliveviewdisabled");
                if (value.IsEmpty())
                    return null;
                return !value.ToBool();
            }
        }

        private Lazy<UserContact> _Contacts { get; }
        public UserContact Contacts => _Contacts.Value;

        #endregion

        #region Roles, rights and groups

        private Lazy<LinkedItems<Role, UserRole>> _Roles { get; }
        public LinkedItems<Role, UserRole> Roles => _Roles.Value;

        private Lazy<LinkedItems<Right, UserRight>> _Rights { get; }
        public LinkedItems<Right, UserRight> Rights => _Rights.Value;

        private Lazy<LinkedItems<Group, UserGroup>> _Groups { get; }
        public LinkedItems<Group, UserGroup> Groups => _Groups.Value;

        /// <summary>
        /// True when the user holds a role of type SuperAdminRole. IsPermittedTo uses it to skip
        /// all item permission checks.
        /// </summary>
        public bool IsSuperAdmin => Roles.Contains<SuperAdminRole>();

        /// <summary>
        /// An enabled user holding the right to sign in to the back office.
        /// </summary>
        internal bool CanLogin()
        {
            // Both conditions are needed. Authenticate checks this after the credentials, so a
            // correct password on a disabled account, or one without the login right, still fails
            // with "not-allowed".
            return IsEnabled && Rights.Contains(API.Rights.LoginToArgyleFox);
        }

        /// <summary>
        /// A super admin may see every item. Any other user may see an item when it is one of the
        /// item's users, or holds one of the roles the item requires (the Users role when the item
        /// sets none).
        /// </summary>
        public bool IsPermittedTo(DatastoreItem item)
        {
            // A missing item is refused rather than throwing, so DeleteDatastoreItem and other
            // callers can pass lookups through unchecked.
            if (item == null)
                return false;

            if (IsSuperAdmin)
                return true;

            // A user listed directly on the item's permissions gets access whatever roles it
            // holds.
            if (item.GetPermissions(WEBSITE, out var permission) && permission.Users.Contains(Id))
                return true;

            // Otherwise access needs any overlap between the item's security roles and the user's
            // roles. An empty role list yields false.
            return item.GetSecurityRoles(WEBSITE).Any(r => Roles.Contains(r.Id));
        }

        #endregion

        #region Sign-in records and sessions

        private Lazy<UserLogins> _Logins { get; }
        public UserLogins Logins => _Logins.Value;

        private Lazy<UserFailedLogins> _FailedLogins { get; }
        public UserFailedLogins FailedLogins => _FailedLogins.Value;

        private Lazy<UserBlockedIpAddresses> _BlockedIpAddresses { get; }
        public UserBlockedIpAddresses BlockedIpAddresses => _BlockedIpAddresses.Value;

        private Lazy<UserSessions> _Sessions { get; }
        public UserSessions Sessions => _Sessions.Value;

        #endregion

        #region Password

        private Lazy<UserPassword> _Password { get; }
        public UserPassword Password => _Password.Value;

        public void SetPassword(string password)
        {
            // Set also clears the password-change-required flag, so any new password, from the
            // editor, a model or a reset, ends that requirement.
            Password.Set(password);
        }

        /// <summary>
        /// IsAcceptable compares the length against this value: a 6-character password is refused
        /// and a 7-character one passes.
        /// </summary>
        public const int MinimumPasswordLength = 7;

        public Input ChangePasswordInput()
        {
            var input = new Input()
            {
                Title = "Change the password of " + Name,
                NumberOfColumns = 1
            };
            // The field keys "password" and "confirmpassword" are the names ChangePassword reads
            // back from the request.
            input.AddField("New Password", InputFieldTypes.Password, "password");
            input.AddField("Confirm New Password", InputFieldTypes.Password, "confirmpassword");
            return input;
        }

        public bool ChangePassword(ArgyleFoxRequest req, out string errorMessage)
        {
            // The posted value is read first; the query string is the fallback when nothing was
            // posted.
            var password = req.P("password").OrDefault(() => req.Q("password"));
            var confirm = req.P("confirmpassword").OrDefault(() => req.Q("confirmpassword"));

            // On refusal, errorMessage carries IsAcceptable's text and nothing is written.
            if (!UserPassword.IsAcceptable(password, confirm, out errorMessage))
                return false;

            SetPassword(password);

            // The log names the signed-in user from the request's session, who may be someone
            // other than the user whose password changed.
            ConsoleLogger.Important(WEBSITE, GetType(), req.Session.User.Name + " changed the password of " + Name);

            errorMessage = null;
            return true;
        }

        #endregion

        #region My profile

        public Input GetMyProfileInput()
        {
            // The form starts from the contact fields. An unset theme shows as UIThemes.Default
            // and unset live view shows as on.
            var input = Contacts.ToDoInput();
            input.Title = "My Profile";
            input.AddField<UIThemes>("Theme", "uitheme", UITheme ?? UIThemes.Default);
            // Posted back under this key. ReceiveMyProfileInput negates it into
            // "isliveviewdisabled".
            input.AddField("Live View", InputFieldTypes.Toggle, "isliveviewenabled", IsLiveViewEnabled ?? true);
            return input;
        }

        public virtual bool ReceiveMyProfileInput(ArgyleFoxRequest req, out string errorMessage)
        {
            // Contact fields are handled first. If they are refused, the theme and live-view
            // values are not saved either.
            if (!Contacts.ReceiveProfileInput(req, out errorMessage))
                return false;

            var values = new Dictionary<string, string>();

            // A theme that does not parse is ignored without an error, and the stored theme stays
            // unchanged.
            if (req.Post.TryGetValue("uitheme", out var theme) && Enum.TryParse<UIThemes>(theme, true, out var uiTheme))
                values["uitheme"] = uiTheme.ToName();

            // The toggle is negated before storing, so switching live view on writes the integer
            // form of false to "isliveviewdisabled".
            if (req.Post.TryGetValue("isliveviewenabled", out var liveView))
                values["isliveviewdisabled"] = (!liveView.ToBool()).ToInteger().ToString();

            // The values are written in one update, and only when something was posted, so an
            // empty form causes no write.
            if (values.Count > 0)
                DatastoreItem.Update(values);

            errorMessage = null;
            return true;
        }

        #endregion

        #region Items

        /// <summary>
        /// Deletes an item this user may see, backing it up first.
        /// </summary>
        public bool DeleteDatastoreItem(string spid, int id, out string errorMessage)
        {
            // The item is looked up by its store id and item id. A missing item gets its own
            // message before any permission check.
            if (!DatastoreItems.Get(WEBSITE, spid, id, out var item))
            {
                errorMessage = "That item does not exist.";
                return false;
            }

            // Deleting uses the same rule as seeing an item, so any user who can see an item can
            // also delete it.
            if (!IsPermittedTo(item))
            {
                errorMessage = "The Security permissions on this item do not allow you to delete it.";
                return false;
            }

            // The asynchronous delete is waited on synchronously. Its error message and success
            // flag become this method's result.
            var result = new DatastoreItemDeleteRequest(null, item).Delete().GetAwaiter().GetResult();

            errorMessage = result.ErrorMessage;
            return result.IsSuccessful;
        }

        #endregion

        #region Editor

        public void AddTo(Editor editor)
        {
            // The keys match the data keys the User properties read, so edits here show in Email,
            // FirstName, UITheme and the others. "phone" is also a key of Model.
            editor.Tabs.Properties.AddFields(Spid, Id,
                new TextField("firstname", "First Name"),
                new TextField("lastname", "Last Name"),
                new TextField("email", "E-mail Address"),
                new TextField("phone", "Phone Number"),
                new ImageField("image", "Picture"),
                new EnumField("uitheme", "Theme", typeof(UIThemes)),
                new ToggleField("active", "Status")
            );

            // The manager tab shows the UserManagerView for this user.
            editor.Tabs.Manager.AddFields(Spid, Id,
                new ManagementField(Views.UserManagerView.View.Name)
            );
        }

        #endregion

        /// <summary>
        /// What a user account is created or updated from. The password, roles and rights are
        /// applied once the account exists.
        /// </summary>
        public class Model : OfItemData<User>
        {
            public Model()
            {
            }

            /// <summary>
            /// The account is of the given User type.
            /// </summary>
            public Model(Type type)
            {
                // Stored under "__typename__" as the type's full name.
                TypeName = type.FullName;
            }

            [JsonProperty("__typename__")]
            public string TypeName { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("firstname")]
            public string FirstName { get; set; }

            [JsonProperty("lastname")]
            public string LastName { get; set; }

            [JsonProperty("phone")]
            public string Phone { get; set; }

            [JsonProperty("image")]
            public string Image { get; set; }

            [JsonProperty("uitheme")]
            public UIThemes? UITheme { get; set; }

            [JsonProperty("isliveviewdisabled")]
            public bool? IsLiveViewDisabled { get; set; }

            /// <summary>
            /// Excluded from the stored JSON, so the plain text never reaches the item data. Apply
            /// hashes it through SetPassword after the item exists.
            /// </summary>
            [JsonIgnore]
            public string Password { get; set; }

            /// <summary>
            /// Not stored as item data. Apply adds each entry to the user's link table once the
            /// user has an Id.
            /// </summary>
            [JsonIgnore]
            public List<Right> Rights { get; } = new List<Right>();

            [JsonIgnore]
            public List<Role> Roles { get; } = new List<Role>();

            /// <summary>
            /// Creating and updating both run Apply, so a model can add roles, rights or a new
            /// password in either case.
            /// </summary>
            public override void OnCreate(User item)
            {
                Apply(item);
            }

            public override void OnUpdate(User item)
            {
                Apply(item);
            }

            private void Apply(User item)
            {
                // An empty password leaves the stored hash alone, so an update without a password
                // keeps the current one.
                if (!Password.IsEmpty())
                    item.SetPassword(Password);

                // Null entries are skipped. Roles are only added here, so roles missing from the
                // list stay linked.
                foreach (var role in Roles.Where(r => r != null))
                    item.Roles.Add(role);

                foreach (var right in Rights.Where(r => r != null))
                    item.Rights.Add(right);
            }
        }
    }

    /// <summary>
    /// The user accounts of the back office, with their sessions, sign-in records and links.
    /// </summary>
    public class Users : OfItemsAbstracts<User, User.Model>
    {
        public Users(SolriVan api) : base(api.WEBSITE, User.Spid)
        {
            API = api;
            // Both stored emails and looked-up keys are lower-cased with the invariant culture, so
            // differently cased addresses map to one key.
            ByEmail = Lookups.Create(i => i.Email.ToLowerInvariant(), k => k.ToLowerInvariant());

            _Sessions = ApplicationExtensions.GetLazy(() => new UsersSessions(API));
            _Logins = ApplicationExtensions.GetLazy(() => new UsersLogins(API));
            _FailedLogins = ApplicationExtensions.GetLazy(() => new UsersFailedLogins(API));
            _BlockedIpAddresses = ApplicationExtensions.GetLazy(() => new UsersBlockedIpAddresses(API));
            _RoleLinks = ApplicationExtensions.GetLazy(() => new UsersRoles(API));
            _RightLinks = ApplicationExtensions.GetLazy(() => new UsersRights(API));
            _GroupLinks = ApplicationExtensions.GetLazy(() => new UsersGroups(API));
        }

        public SolriVan API { get; }

        internal OfItemsLookup<string> ByEmail { get; }

        private Lazy<UsersSessions> _Sessions { get; }
        public UsersSessions Sessions => _Sessions.Value;

        private Lazy<UsersLogins> _Logins { get; }
        public UsersLogins Logins => _Logins.Value;

        private Lazy<UsersFailedLogins> _FailedLogins { get; }
        public UsersFailedLogins FailedLogins => _FailedLogins.Value;

        private Lazy<UsersBlockedIpAddresses> _BlockedIpAddresses { get; }
        public UsersBlockedIpAddresses BlockedIpAddresses => _BlockedIpAddresses.Value;

        private Lazy<UsersRoles> _RoleLinks { get; }
        internal UsersRoles RoleLinks => _RoleLinks.Value;

        private Lazy<UsersRights> _RightLinks { get; }
        internal UsersRights RightLinks => _RightLinks.Value;

        private Lazy<UsersGroups> _GroupLinks { get; }
        internal UsersGroups GroupLinks => _GroupLinks.Value;

        /// <summary>
        /// Finds a user by email address, whatever its case.
        /// </summary>
        public bool Get(string email, out User user)
        {
            // Null or empty input returns false without touching the lookup.
            if (email.IsEmpty())
            {
                user = null;
                return false;
            }

            // The input is trimmed here because the lookup only lower-cases its key. Leading or
            // trailing spaces would otherwise make the lookup miss.
            return ByEmail.TryGetValue(email.Trim().ToLowerInvariant(), out user);
        }

        /// <summary>
        /// Same as Get(email, out user).
        /// </summary>
        public bool GetByEmail(string email, out User user)
        {
            return Get(email, out user);
        }

        /// <summary>
        /// The links, sessions and sign-in records of a deleted user go with it.
        /// </summary>
        public override bool Delete(User item, out string errorMessage)
        {
            // The id is kept before the item is deleted and is used for all the cleanup below.
            var id = item.Id;

            // If the base delete fails, links, permissions and sessions are all left in place.
            if (!base.Delete(item, out errorMessage))
                return false;

            // The user is the first side of its role, right and group links, but the second side
            // of permission user links, hence UnlinkItem2 there.
            RoleLinks.UnlinkItem1(id);
            RightLinks.UnlinkItem1(id);
            GroupLinks.UnlinkItem1(id);
            API.Permissions.UserLinks.UnlinkItem2(id);
            // Ending the sessions stops the deleted user's sids from finding a session.
            Sessions.EndAllOf(id);

            return true;
        }

        #region Sign in

        /// <summary>
        /// Signs a user in with its email address and password, from the address of the request.
        /// On success the result carries the sid of a new session. Addresses that the user blocked
        /// are refused, and a wrong password is recorded as a failed sign-in; the user is told by
        /// email when it came from an address it never signed in from.
        /// </summary>
        public UserAuthenticationResult Authenticate(WebsiteRequest req, string email, string password)
        {
            // The result starts as a local sign-in from the request's address. Fail and the
            // success path fill in the rest.
            var result = new UserAuthenticationResult(email)
            {
                IpAddress = req.IpAddress,
                Source = "local"
            };

            // Missing credentials fail before any lookup, so no failed sign-in is recorded.
            if (email.IsEmpty() || password.IsEmpty())
                return Fail(result, "Please enter your email address and your password.", "missing-credentials");

            User user;

            // When the external authenticator accepts the request, it alone checks the
            // credentials. The blocked-address check, the local password and failed-sign-in
            // records are all skipped on that path.
            if (RealityEngine.Authenticator.IsAuthenticatable(req))
            {
                var response = RealityEngine.Authenticator.Authenticate(req, email, password);

                // The message falls back from the response's error, to the request's error, to a
                // generic text.
                if (!response.IsSuccessful)
                    return Fail(result, response.ErrorMessage.OrDefault(req.ErrorMessage).OrDefault("The sign-in failed."), "remote-authentication-failed");

                user = response.User;
                result.Source = "realityengine";
            }
            else
            {
                // An unknown email gets the same message as a wrong password.
                if (!Get(email, out user))
                    return Fail(result, "The email address or the password is incorrect.", "invalid-credentials");

                // Checked before the password, so attempts from a blocked address are not recorded
                // as failed sign-ins.
                if (user.BlockedIpAddresses.ByIpAddress.ContainsKey(req.IpAddress))
                    return Fail(result, "Signing in from your address has been blocked.", "blocked-ip-address");

                if (!user.Password.IsValid(password))
                {
                    // Only a wrong password for a known, unblocked user is recorded.
                    OnFailedLogin(user, req.IpAddress);
                    return Fail(result, "The email address or the password is incorrect.", "invalid-credentials");
                }
            }

            // Users from both paths must pass CanLogin.
            if (!user.CanLogin())
                return Fail(result, "Your user account is not allowed to sign in here.", "not-allowed");

            // The session is created first because the login record references it.
            var session = Sessions.Create(user, req);

            Logins.Create(new UserLogin.Model(user, session, req.IpAddress));

            result.Session = session;
            result.Sid = session.Sid;
            result.Status = WebsiteRequestStatuses.OK.ToName();
            result.Message = "Welcome " + user.Name;
            // The URL carries the new sid, so following it acts as this session.
            result.Url = "/remote/?action=argylefox&sid=" + session.Sid;
            // Read from the flag that UserPassword.Set clears.
            result.IsPasswordChangeRequired = user.Password.IsChangeRequired;

            ConsoleLogger.Important(WEBSITE, GetType(), user.Email + " signed in from " + req.IpAddress);

            return result;
        }

        /// <summary>
        /// Marks the passed result as an error and returns that same object.
        /// </summary>
        private static UserAuthenticationResult Fail(UserAuthenticationResult result, string message, string errorCode)
        {
            result.Status = WebsiteRequestStatuses.ERROR.ToName();
            result.Message = message;
            result.ErrorCode = errorCode;
            return result;
        }

        private void OnFailedLogin(User user, string ipAddress)
        {
            // Whether the attempt is suspicious is decided by the user's login history through
            // Logins.IsSuspicious, and stored on the record.
            var failedLogin = user.FailedLogins.Create(new UserFailedLogin.Model(user, ipAddress)
            {
                IsSuspicious = user.Logins.IsSuspicious(ipAddress)
            });

            ConsoleLogger.Important(WEBSITE, GetType(), "Failed sign-in of " + user.Email + " from " + ipAddress);

            // Only suspicious failures email the user.
            if (failedLogin.IsSuspicious)
                failedLogin.NotifyUser(user);
        }

        #endregion
    }

    /// <summary>
    /// The password of a user, kept as a salted PBKDF2 hash, and its reset by emailed code.
    /// </summary>
    public class UserPassword
    {
        /// <summary>
        /// Data keys on the user's item. The hash and the change-required flag are written together
        /// by Set.
        /// </summary>
        internal const string HashKey = "password";
        internal const string ChangeRequiredKey = "ispasswordchangerequired";
        private const string Scheme = "pbkdf2";
        /// <summary>
        /// Stored hashes have the form "pbkdf2$100000$salt$hash". The 16-byte salt becomes 24
        /// Base64 characters and the 32-byte hash 44.
        /// </summary>
        private const int Iterations = 100000;
        private const int SaltSize = 16;
        private const int HashSize = 32;

        public UserPassword(User user)
        {
            User = user;
            Reset = new UserPasswordReset(this);
        }

        public User User { get; }

        public UserPasswordReset Reset { get; }

        public bool IsSet => !User.Data.Get(HashKey).IsEmpty();

        /// <summary>
        /// Set writes "0" here, so the flag is cleared whenever a password is set.
        /// </summary>
        public bool IsChangeRequired => User.Data.Get<bool>(ChangeRequiredKey);

        internal static bool IsAcceptable(string password, string confirm, out string errorMessage)
        {
            // The checks run in order: empty, then length, then match. A 3-character password
            // therefore gets the length message even if the confirmation differs.
            if (password.IsEmpty())
            {
                errorMessage = "No password was received.";
                return false;
            }

            if (password.Length < User.MinimumPasswordLength)
            {
                errorMessage = $"The password you entered is too short. It must be at least {User.MinimumPasswordLength} characters long.";
                return false;
            }

            if (password != confirm)
            {
                errorMessage = "The passwords you entered do not match.";
                return false;
            }

            errorMessage = null;
            return true;
        }

        internal void Set(string password)
        {
            // One update writes the new hash and clears the change-required flag.
            User.DatastoreItem.Update(new Dictionary<string, string>()
            {
                { HashKey, Hash(password) },
                { ChangeRequiredKey, "0" }
            });
        }

        /// <summary>
        /// True when the password matches the stored hash.
        /// </summary>
        public bool IsValid(string password)
        {
            if (password.IsEmpty())
                return false;

            var stored = User.Data.Get(HashKey);
            if (stored.IsEmpty())
                return false;

            // Anything but four '$'-separated parts starting with "pbkdf2" fails instead of
            // throwing.
            var parts = stored.Split('$');
            if (parts.Length != 4 || parts[0] != Scheme)
                return false;

            try
            {
                // The iteration count is read from the stored value, not from Iterations, so
                // changing the constant still lets older hashes check with the count they were
                // made with.
                var iterations = parts[1].ToInteger();
                var salt = Convert.FromBase64String(parts[2]);
                var expected = Convert.FromBase64String(parts[3]);
                // The key is derived with the stored salt and the stored hash's length, so hashes
                // of any size compare like for like.
                var actual = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, System.Security.Cryptography.HashAlgorithmName.SHA256, expected.Length);
                // Compared in time that does not depend on where the bytes first differ.
                return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(actual, expected);
            }
            catch (FormatException)
            {
                // Bad Base64 in the salt or hash counts as a mismatch.
                return false;
            }
        }

        private static string Hash(string password)
        {
            // A fresh random salt is drawn on each call, so the same password gives a different
            // stored string each time it is set.
            var salt = System.Security.Cryptography.RandomNumberGenerator.GetBytes(SaltSize);
            var hash = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, System.Security.Cryptography.HashAlgorithmName.SHA256, HashSize);
            return $"{Scheme}${Iterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }
    }

    /// <summary>
    /// A password reset: a code is emailed to the user, and the code lets it choose a new password
    /// within the hour.
    /// </summary>
    public class UserPasswordReset
    {
        internal const string CodeKey = "passwordresetcode";
        internal const string ExpiresKey = "passwordresetexpires";
        /// <summary>
        /// A requested code is accepted until this long after the request.
        /// </summary>
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        public UserPasswordReset(UserPassword password)
        {
            Password = password;
        }

        private UserPassword Password { get; }
        private User User => Password.User;

        /// <summary>
        /// Makes a new code and emails it to the user.
        /// </summary>
        public void Request(WebsiteRequest req)
        {
            // Each request overwrites the stored code, so only the latest code sent works.
            var code = StringExtensions.RandomString(8).ToUpperInvariant();

            // The expiry is written in round-trip "o" format from local time; IsValid parses it
            // with RoundtripKind and compares it with local time.
            User.DatastoreItem.Update(new Dictionary<string, string>()
            {
                { CodeKey, code },
                { ExpiresKey, DateTime.Now.Add(Lifetime).ToString("o") }
            });

            var body = new System.Text.StringBuilder()
                .Append($"<p>Hello {User.FirstName} {User.LastName},</p>")
                .Append("<p>Someone asked to reset the password of your account.</p>")
                .Append($"<p>Your password reset code is: <strong>{code}</strong></p>")
                .Append("<p>The code can be used for one hour. If you did not ask for it, please ignore this email.</p>")
                .ToString();

            // The send result is discarded, so a failed email still leaves a valid code stored.
            User.WEBSITE.EmailsAPI().Emails.Create("Password Reset", body, User.Email).Send(out _);

            ConsoleLogger.Important(User.WEBSITE, GetType(), "Password reset requested for " + User.Email + " from " + req.IpAddress);
        }

        /// <summary>
        /// True when the code is the last one sent and has not expired.
        /// </summary>
        public bool IsValid(string code)
        {
            var stored = User.Data.Get(CodeKey);

            // An empty stored code, as left after Change, rejects every input.
            if (code.IsEmpty() || stored.IsEmpty())
                return false;

            // Compared ignoring case after trimming, so a lower-case code typed with spaces still
            // matches.
            if (!string.Equals(stored, code.Trim(), StringComparison.OrdinalIgnoreCase))
                return false;

            // An expiry that is missing or does not parse rejects the code.
            if (!DateTime.TryParse(User.Data.Get(ExpiresKey), null, System.Globalization.DateTimeStyles.RoundtripKind, out var expires))
                return false;

            return expires > DateTime.Now;
        }

        /// <summary>
        /// Sets the new password and uses up the code.
        /// </summary>
        public bool Change(string code, string password, string confirmPassword)
        {
            // A bad code and an unacceptable password both just return false, without a message.
            if (!IsValid(code))
                return false;

            if (!UserPassword.IsAcceptable(password, confirmPassword, out _))
                return false;

            // The password is set before the code is cleared.
            Password.Set(password);

            // Clearing both keys means a code works only once, because IsValid rejects an empty
            // stored code.
            User.DatastoreItem.Update(new Dictionary<string, string>()
            {
                { CodeKey, string.Empty },
                { ExpiresKey, string.Empty }
            });

            return true;
        }
    }

    #region Links of users

    public class UserRole : ItemLink
    {
        public const string Spid = "system-users-roles";
        /// <summary>
        /// The link's first column is the user id and its second the role id. UsersRoles uses the
        /// same names.
        /// </summary>
        public UserRole(DatastoreItem item) : base(item, "userid", "roleid") { }
    }

    /// <summary>
    /// Which user holds which role.
    /// </summary>
    public class UsersRoles : ItemLinks<UserRole>
    {
        /// <summary>
        /// The column names must match UserRole's for Users.Delete's UnlinkItem1 to remove a user's
        /// role rows.
        /// </summary>
        public UsersRoles(SolriVan api) : base(api, UserRole.Spid, "userid", "roleid") { }
        public override UserRole CreateInstance(DatastoreItem datastoreItem) => new UserRole(datastoreItem);
    }

    public class UserRight : ItemLink
    {
        public const string Spid = "system-users-rights";
        /// <summary>
        /// User id first, right id second, as in UsersRights.
        /// </summary>
        public UserRight(DatastoreItem item) : base(item, "userid", "rightid") { }
    }

    /// <summary>
    /// Which user holds which right.
    /// </summary>
    public class UsersRights : ItemLinks<UserRight>
    {
        public UsersRights(SolriVan api) : base(api, UserRight.Spid, "userid", "rightid") { }
        public override UserRight CreateInstance(DatastoreItem datastoreItem) => new UserRight(datastoreItem);
    }

    public class UserGroup : ItemLink
    {
        public const string Spid = "system-users-groups";
        /// <summary>
        /// User id first, group id second, as in UsersGroups.
        /// </summary>
        public UserGroup(DatastoreItem item) : base(item, "userid", "groupid") { }
    }

    /// <summary>
    /// Which user belongs to which group.
    /// </summary>
    public class UsersGroups : ItemLinks<UserGroup>
    {
        public UsersGroups(SolriVan api) : base(api, UserGroup.Spid, "userid", "groupid") { }
        public override UserGroup CreateInstance(DatastoreItem datastoreItem) => new UserGroup(datastoreItem);
    }

    #endregion
}

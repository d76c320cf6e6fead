using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// One signed-in session of a user, found by its sid. The request that carries the sid acts
    /// for the user until the session ends.
    /// </summary>
    public class UserSession : OfItem
    {
        public const string Spid = "system-users-sessions";

        /// <summary>
        /// The time of the last request is written at most once a minute.
        /// </summary>
        private static readonly TimeSpan LastRequestResolution = TimeSpan.FromMinutes(1);

        public UserSession(DatastoreItem item) : base(item) { }

        private SolriVan API => WEBSITE.SolriVanAPI();

        internal const string UserIdKey = "userid";
        public int UserId => Data.Get<int>(UserIdKey);
        public User User => API.Users.Get(UserId, out var user) ? user : null;
        public string Sid => Data.Get("sid");
        public string IpAddress => Data.Get("ipaddress");
        public string UserAgent => Data.Get("useragent");
        public DateTime DateAdded => Data.Get<DateTime>("dateadded");
        public DateTime LastRequest => Data.Get<DateTime>("lastrequest");

        /// <summary>
        /// Records the time, address and browser of a request made in this session.
        /// </summary>
        internal void OnRequest(WebsiteRequest req)
        {
            var values = new Dictionary<string, string>();

            if (DateTime.Now - LastRequest > LastRequestResolution)
                values["lastrequest"] = DateTime.Now.ToString();

            if (!req.IpAddress.IsEmpty() && req.IpAddress != IpAddress)
                values["ipaddress"] = req.IpAddress;

            var browser = req.Browser;
            if (!browser.IsEmpty() && browser != UserAgent)
                values["useragent"] = browser;

            if (values.Count > 0)
                DatastoreItem.Update(values);
        }

        public class Model : OfItemData<UserSession>
        {
            internal Model(User user, string sid, WebsiteRequest req)
            {
                UserId = user.Id;
                Sid = sid;
                IpAddress = req.IpAddress;
                UserAgent = req.Browser;
                LastRequest = DateTime.Now;
            }

            [JsonProperty("userid")] public int UserId { get; set; }
            [JsonProperty("sid")] public string Sid { get; set; }
            [JsonProperty("ipaddress")] public string IpAddress { get; set; }
            [JsonProperty("useragent")] public string UserAgent { get; set; }
            [JsonProperty("lastrequest")] public DateTime? LastRequest { get; set; }
        }
    }

    /// <summary>
    /// Every session, found by sid.
    /// </summary>
    public class UsersSessions : OfItems<UserSession, UserSession.Model>
    {
        internal UsersSessions(SolriVan api) : base(api.WEBSITE, UserSession.Spid)
        {
            API = api;
            BySid = Lookups.Create(i => i.Sid);
            ByUserId = Lookups.CreateGroup(i => i.UserId);
        }

        private SolriVan API { get; }

        internal OfItemsLookup<string> BySid { get; }
        internal Selmelio.Database.Collections.OfItems<UserSession>.OfItemsLookupGroup<int> ByUserId { get; }

        public override UserSession CreateInstance(DatastoreItem datastoreItem) => new UserSession(datastoreItem);

        public bool Get(string sid, out UserSession session)
        {
            if (sid.IsEmpty())
            {
                session = null;
                return false;
            }

            return BySid.TryGetValue(sid, out session);
        }

        /// <summary>
        /// Starts a session of the user for the request, with a new random sid.
        /// </summary>
        internal UserSession Create(User user, WebsiteRequest req)
        {
            return Create(new UserSession.Model(user, GenerateNewToken("sid", 64), req));
        }

        /// <summary>
        /// Ends the session of the request.
        /// </summary>
        public void Logout(ArgyleFoxRequest req)
        {
            var session = req.Session;

            if (session == null || !All.ContainsKey(session.Id))
                return;

            if (!Delete(session, out var errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return;
            }

            ConsoleLogger.Important(API.WEBSITE, GetType(), "Session ended for user " + session.UserId);
        }

        /// <summary>
        /// Ends every session of a user.
        /// </summary>
        internal void EndAllOf(int userId)
        {
            if (ByUserId.TryGetValue(userId, out var sessions) && sessions.Length > 0)
                Delete(sessions, out _);
        }
    }

    /// <summary>
    /// The sessions of one user, the latest first.
    /// </summary>
    public class UserSessions : OfItemChildren<User, UsersSessions, UserSession, UserSession.Model>
    {
        internal UserSessions(User user) : base(user, user.API.Users.Sessions, i => i.ByUserId, UserSession.UserIdKey)
        {
        }

        public override UserSession[] OrderedGetter() => All.OrderByDescending(i => i.LastRequest).ToArray();
    }

    /// <summary>
    /// Every failed sign-in, found by the sid of its emailed link.
    /// </summary>
    public class UsersFailedLogins : OfItems<UserFailedLogin, UserFailedLogin.Model>
    {
        internal UsersFailedLogins(SolriVan api) : base(api.WEBSITE, UserFailedLogin.Spid)
        {
            BySid = Lookups.Create(i => i.Sid);
            ByUserId = Lookups.CreateGroup(i => i.UserId);
        }

        public OfItemsLookup<string> BySid { get; }
        internal Selmelio.Database.Collections.OfItems<UserFailedLogin>.OfItemsLookupGroup<int> ByUserId { get; }

        public override UserFailedLogin CreateInstance(DatastoreItem datastoreItem) => new UserFailedLogin(datastoreItem);
    }

    /// <summary>
    /// The failed sign-ins of one user, the latest first.
    /// </summary>
    public class UserFailedLogins : OfItemChildren<User, UsersFailedLogins, UserFailedLogin, UserFailedLogin.Model>
    {
        internal UserFailedLogins(User user) : base(user, user.API.Users.FailedLogins, i => i.ByUserId, UserFailedLogin.UserIdKey)
        {
        }

        public override UserFailedLogin[] OrderedGetter() => All.OrderByDescending(i => i.Date).ToArray();
    }

    /// <summary>
    /// An address that a user blocked from signing in to its account, through the link of a
    /// failed sign-in email.
    /// </summary>
    public class UserBlockedIpAddress : OfItem
    {
        public const string Spid = "system-users-blocked-ipaddresses";

        internal UserBlockedIpAddress(DatastoreItem item) : base(item) { }

        private SolriVan API => WEBSITE.SolriVanAPI();

        internal const string UserIdKey = "userid";
        public int UserId => Data.Get<int>(UserIdKey);
        public string IpAddress => Data.Get("ipaddress");
        public DateTime Date => Data.Get<DateTime>("dateadded");

        /// <summary>
        /// The token of the link that lifts the block; it is made on first read.
        /// </summary>
        internal string Sid => Data.Get("sid").OrDefault(SidGetter);

        private string SidGetter()
        {
            var sid = API.Users.BlockedIpAddresses.GenerateNewToken("sid", 64);
            DatastoreItem.Update("sid", sid);
            return sid;
        }

        /// <summary>
        /// Lifts the block.
        /// </summary>
        public bool Delete(out string errorMessage)
        {
            return API.Users.BlockedIpAddresses.Delete(this, out errorMessage);
        }

        public class Model : OfItemData<UserBlockedIpAddress>
        {
            public Model(User user, string ipAddress)
            {
                UserId = user.Id;
                IpAddress = ipAddress;
                Date = DateTime.Now;
            }

            [JsonProperty("userid")] public int UserId { get; set; }
            [JsonProperty("ipaddress")] public string IpAddress { get; set; }
            [JsonProperty("dateadded")] public DateTime? Date { get; set; }

            public override void OnCreate(UserBlockedIpAddress item)
            {
                var sid = item.Sid;
            }
        }
    }

    /// <summary>
    /// Every blocked address, found by the sid of its unblock link.
    /// </summary>
    public class UsersBlockedIpAddresses : OfItems<UserBlockedIpAddress, UserBlockedIpAddress.Model>
    {
        internal UsersBlockedIpAddresses(SolriVan api) : base(api.WEBSITE, UserBlockedIpAddress.Spid)
        {
            BySid = Lookups.Create(i => i.Sid);
            ByUserId = Lookups.CreateGroup(i => i.UserId);
        }

        public OfItemsLookup<string> BySid { get; }
        internal Selmelio.Database.Collections.OfItems<UserBlockedIpAddress>.OfItemsLookupGroup<int> ByUserId { get; }

        public override UserBlockedIpAddress CreateInstance(DatastoreItem datastoreItem) => new UserBlockedIpAddress(datastoreItem);
    }

    /// <summary>
    /// The addresses one user blocked.
    /// </summary>
    public class UserBlockedIpAddresses : OfItemChildren<User, UsersBlockedIpAddresses, UserBlockedIpAddress, UserBlockedIpAddress.Model>
    {
        internal UserBlockedIpAddresses(User user) : base(user, user.API.Users.BlockedIpAddresses, i => i.ByUserId, UserBlockedIpAddress.UserIdKey)
        {
            ByIpAddress = Lookups.CreateGroup(i => i.IpAddress);
        }

        internal Selmelio.Sitepages.CMS.OfItemsCategoryBase<int, User, UserBlockedIpAddress>.OfItemsLookupGroup<string> ByIpAddress { get; }
    }
}

/*
 * Stores failed login attempts and successful logins per user and IP address, and uses them to
 * detect unfamiliar addresses and to let a user ban one. Each failed login gets a random sid token
 * that is stored on the item. The token is embedded in an emailed link that points to the ban
 * hook. When that link is followed, BlockIpAddress adds the address to the user's blocked list
 * unless the user has logged in successfully from it. UsersLogins indexes all logins by user id,
 * and UserLogins groups one user's logins by address.
 */
using System;
using System.Linq;
using System.Text;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Emails;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan
{
  public             class    UserFailedLogin : OfItem
  {
    private             SolriVan API => WEBSITE.SolriVanAPI();
    public const        string Spid = "system-users-failed-logins";
    internal UserFailedLogin(DatastoreItem item) : base(item) { }
    internal const      string UserIdKey = "userid";
    internal int        UserId => Data.Get<int>(UserIdKey);
    internal DateTime   Date => Data.Get<DateTime>("dateadded");

    public string IpAddress => Data.Get("ipaddress");
    public bool IsSuspicious => Data.Get<bool>("issuspicious");

    internal const string BanIpAddressHook = "system-users-failed-logins-ban-ip-address";
                         
    /// <summary>
    /// An empty stored sid is replaced by a new 64-character token, which is saved to the item, so
    /// repeated reads return the same value.
    /// </summary>
    internal string     Sid => Data.Get("sid").OrDefault(SidGetter);

    private string SidGetter()
    {
      var sid = API.Users.FailedLogins.GenerateNewToken("sid", 64);
      Data.Update("sid", sid);
      return sid;
    }

                   
    public class Model : OfItemData<UserFailedLogin>
    {
      internal Model(User user, string ipAddress)
      {
        UserId    = user.Id;
        Date      = DateTime.Now;
        IpAddress = ipAddress;
      }
      [Newtonsoft.Json.JsonProperty("userid"        )] public int       UserId { get; set; }
      [Newtonsoft.Json.JsonProperty("dateadded"     )] public DateTime? Date { get; set; }
      [Newtonsoft.Json.JsonProperty("ipaddress"     )] public string    IpAddress { get; set; }
      [Newtonsoft.Json.JsonProperty("issuspicious"  )] public bool?     IsSuspicious { get; set; }

      /// <summary>
      /// Reading Sid here generates and stores the token as soon as the record is created, so the
      /// ban link already has a token when the email is built.
      /// </summary>
      public override void OnCreate(UserFailedLogin item)
      {
        var sid = item.Sid;
      }
    }


    internal void NotifyUser(User user)
    {
      var api   = WEBSITE.EmailsAPI();
      // The send result and confirmation are discarded, so a failed email does not affect the
      // caller.
      _         = api.Emails.Create("Suspicious Login Activity", GetNotifyUserEmailBody(user), user.Email).Send(out var confirmation);
    }

    /// <summary>
    /// The fl parameter carries this record's sid, which is how the ban hook finds the failed login
    /// to block.
    /// </summary>
    private string GetBanUrl() => $"{WEBSITE.ENVIRONMENT.ProtocolAndDomain()}/remote/?action={BanIpAddressHook}&fl={Sid}";
    private string GetNotifyUserEmailBody(User user)
    {
      return new StringBuilder()
        .Append($"<p>Hello {user.FirstName} {user.LastName},</p>")
        .Append($"<p>Someone tried to login to your account with the wrong password.</p>")
        .Append($"<p>(If this was you, please ignore this email.)</p>")
        .Append($"<p>If this was not you, please <a href=\"{GetBanUrl()}\">CLICK HERE</a> and we will automatically block all further activity from their IP address.</p>")
        .Append("<p>&nbsp;</p>")
        .Append($"<p>Sincerely,</p>")
        .Append($"<p>SolriVan</p>")
        .ToString();
    }

    private bool GetUser(out User? user) => API.Users.Get(UserId, out user);
    
    internal bool BlockIpAddress(out string? errorMessage)
    {
      if (!GetUser(out var user))
      {
        errorMessage = "This link is no longer valid.";
        return false;
      }

      // An address the user has logged in from successfully is never blocked through this link.
      if (user.Logins.ByIpAddress.ContainsKey(IpAddress))
      {
        errorMessage = "This link is no longer a valid link.";
        return false;
      }

      // Blocking an address that is already blocked counts as success, so following the link twice
      // creates no second record.
      if (user.BlockedIpAddresses.ByIpAddress.ContainsKey(IpAddress))
      {
        errorMessage = null;
        return true;
      }

      _ = user.BlockedIpAddresses.Create(new UserBlockedIpAddress.Model(user, IpAddress));
      errorMessage = null;
      return true;
    }

  }

  public class UsersLogins : OfItems<UserLogin, UserLogin.Model>
  {
    internal           UsersLogins(SolriVan api) : base(api.WEBSITE, UserLogin.Spid)
    {
      // This group is the lookup that each user's UserLogins child collection uses to select that
      // user's logins.
      ByUserId = Lookups.CreateGroup(i => i.UserId);
    }
    internal Selmelio.Database.Collections.OfItems<UserLogin>.OfItemsLookupGroup<int> ByUserId { get; }

    public override UserLogin CreateInstance(DatastoreItem datastoreItem) => new UserLogin(datastoreItem);
  }


  public class UserLogins : OfItemChildren<User, UsersLogins, UserLogin, UserLogin.Model>
  {
    private       SolriVan API => WEBSITE.SolriVanAPI();
    /// <summary>
    /// Selects this user's logins from the shared collection through ByUserId, matching on the
    /// "userid" field.
    /// </summary>
    internal UserLogins(User user) : base(user, user.API.Users.Logins, i => i.ByUserId, "userid")
    {
      ByIpAddress = Lookups.CreateGroup(i => i.IpAddress);
    }
    internal Selmelio.Sitepages.CMS.OfItemsCategoryBase<int, User, UserLogin>.OfItemsLookupGroup<string> ByIpAddress { get; }

    public override UserLogin[] OrderedGetter() => All.OrderByDescending(i => i.Date).ToArray();

    /// <summary>
    /// An address counts as suspicious only once the user has at least eight logins and none of
    /// them came from it. With five logins nothing is suspicious; with eight logins, all from other
    /// addresses, a new address is.
    /// </summary>
    internal bool IsSuspicious(string ipAddress) => Ordered.Length > 7 && ByIpAddress.ContainsKey(ipAddress) == false;
  }

  public class    UserLogin : OfItem
  {
    private SolriVan API => WEBSITE.SolriVanAPI();
    public const     string Spid = "system-users-logins";
    internal UserLogin(DatastoreItem item) : base(item) { }
    internal const      string UserIdKey = "userid";
    internal int        UserId => Data.Get<int>(UserIdKey);
    internal DateTime   Date => Data.Get<DateTime>("dateadded");
    public string     IpAddress => Data.Get("ipaddress");
    public int        SessionId => Data.Get<int>("sessionid");


    public class Model : OfItemData<UserLogin>
    {
      internal Model(User user, UserSession session, string ipAddress)
      {
        UserId    = user.Id;
        SessionId = session.Id;
        Date      = DateTime.Now;
        IpAddress = ipAddress;
      }
      [Newtonsoft.Json.JsonProperty("userid"   )] public int       UserId { get; set; }
      [Newtonsoft.Json.JsonProperty("dateadded")] public DateTime? Date { get; set; }
      [Newtonsoft.Json.JsonProperty("ipaddress")] public string    IpAddress { get; set; }
      [Newtonsoft.Json.JsonProperty("sessionid")] public int?      SessionId { get; set; }
    }
  }
}

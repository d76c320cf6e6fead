/*
 * Exercises the back-office sign-in of the running program, shared through the collection fixture,
 * over HTTP: the password check, a group-limited sign-in through the sign-in server, reset codes
 * sent by the forgot-password mail, and the ban and unban links of a suspicious failed sign-in.
 * Each test makes all its requests first and asserts afterwards. The tests share the program's
 * tables, mail and admin password, so each keeps to its own client address and leaves the password
 * as it found it.
 */
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// Every test class in this collection gets the same program instance, and xUnit runs the tests of
/// one collection one after another, not in parallel.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class SignInTests(PlcServerProgram program)
{
    /// <summary>
    /// The failed sign-ins recorded from the address. Read only once the program made the table:
    /// a table made from here would lack the columns the program gives it.
    /// </summary>
    private Selmelio.Database.Record[] FailedLoginsFrom(string ipAddress) =>
        program.Table("systemusersfailedlogins").Query(new() { ["ipaddress"] = ipAddress }, 0).ToArray();

    [Fact]
    public async Task The_sign_in_page_signs_in_with_the_password_records_a_wrong_one_and_logout_ends_the_session()
    {
        // The wrong password is sent from this address alone, which no other test uses, so exactly
        // one failed sign-in is recorded for it.
        using var elsewhere = BackOffice.From("127.0.0.22", program.Http.BaseAddress);
        var page = await program.Http.GetStringAsync("remote/?action=cms-login-page");

        var signedIn = await BackOffice.Authenticate(program.Http, PlcServerProgram.AdminEmail, program.AdminPassword);
        var wrong = await BackOffice.Authenticate(elsewhere, PlcServerProgram.AdminEmail, "not-the-password");
        var sid = (string)signedIn["sid"];
        // The same sid is used before and after logout, so the change from OK to ERROR with
        // NotAuthorized shows the logout ended that session.
        var before = await BackOffice.Get(program.Http, "argylefox-slider", sid);
        await program.Http.GetAsync("remote/?action=cms-logout&sid=" + sid);
        var after = await BackOffice.Get(program.Http, "argylefox-slider", sid);

        Assert.Contains("action=\"/remote/?action=backend-authenticate\"", page);
        Assert.Contains("href=\"/remote/?action=cms-login-page-css\"", page);
        // Only the markup before the first script tag must be free of braces; if the page had no
        // script tag, IndexOf would return -1 and Substring would throw.
        Assert.DoesNotContain("{", page.Substring(0, page.IndexOf("<script>")));
        Assert.True((bool)signedIn["authorized"]);
        Assert.Equal("/remote/?action=argylefox&sid=" + sid, (string)signedIn["url"]);
        Assert.False((bool)wrong["authorized"]);
        Assert.Equal("invalid-credentials", (string)wrong["errorcode"]);
        Assert.Single(FailedLoginsFrom("127.0.0.22"));
        Assert.Equal("OK", (string)before["status"]);
        Assert.Equal("ERROR", (string)after["status"]);
        Assert.Contains(after["_responses"], r => (string)r["type"] == "NotAuthorized");
    }

    [Fact]
    public async Task An_address_of_the_sign_in_server_signs_in_through_it_when_its_account_is_in_the_group()
    {
        var member = await BackOffice.Authenticate(program.Http, SignInServer.MemberEmail, SignInServer.MemberPassword);
        var wrong = await BackOffice.Authenticate(program.Http, SignInServer.MemberEmail, "not-the-password");
        // This call posts the password Base64-encoded from its UTF-8 bytes, and its reply carries
        // authorized under data rather than at the top.
        var outsider = await BackOffice.Post(program.Http, "backend-authenticate", ("email", SignInServer.OutsiderEmail), ("password", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(SignInServer.OutsiderPassword))));
        var slider = await BackOffice.Get(program.Http, "argylefox-slider", (string)member["sid"]);

        Assert.True((bool)member["authorized"]);
        Assert.Equal(("realityengine", "Welcome Grace Hopper"), ((string)member["source"], (string)member["message"]));
        Assert.NotEmpty(slider["data"]["groups"]);
        // The member's slider has groups, but none of their sections is Admin Settings or System
        // Settings.
        Assert.DoesNotContain(slider["data"]["groups"].SelectMany(g => g["sections"]), s => (string)s["name"] is "Admin Settings" or "System Settings");
        Assert.False((bool)wrong["authorized"]);
        Assert.Contains("The email address or the password is incorrect.", (string)wrong["message"]);
        Assert.False((bool)outsider["data"]["authorized"]);
        Assert.Equal("Your password was accepted, but your user account restricts you from logging in here.", (string)outsider["message"]);
    }

    [Fact]
    public async Task A_code_mailed_by_forgot_password_validates_and_resets_the_password_once()
    {
        // Asks for a reset mail and takes the code that first matches uppercase letters or digits
        // inside a strong tag.
        async Task<string> MailedCode()
        {
            await BackOffice.Post(program.Http, "argylefox-forgot-password", ("username", PlcServerProgram.AdminEmail));
            return BackOffice.Match(BackOffice.Mail(program, "Password Reset")[0], "<strong>([A-Z0-9]+)</strong>");
        }
        Task<JObject> Reset(string code, string password) =>
            BackOffice.Post(program.Http, "argylefox-password-reset", ("username", PlcServerProgram.AdminEmail), ("code", code), ("password", password));

        var code = await MailedCode();
        var wrongCode = await BackOffice.Post(program.Http, "argylefox-password-reset-request-validate", ("username", PlcServerProgram.AdminEmail), ("code", "NOTACODE"));
        var valid = await BackOffice.Post(program.Http, "argylefox-password-reset-request-validate", ("username", PlcServerProgram.AdminEmail), ("code", code));
        // A too-short password is refused, and the code still works in the reset that follows.
        var tooShort = await Reset(code, "short");
        JObject reset, again, withNew, withOld;
        try
        {
            reset = await Reset(code, "reset-secret");
            // Reusing a code that already reset the password must fail with "Code is not valid".
            again = await Reset(code, "reset-secret-2");
            withNew = await BackOffice.Authenticate(program.Http, PlcServerProgram.AdminEmail, "reset-secret");
            withOld = await BackOffice.Authenticate(program.Http, PlcServerProgram.AdminEmail, program.AdminPassword);
        }
        finally
        {
            // A fresh code restores the admin password even when a step above threw, so later
            // tests signing in with it still work.
            Assert.True((bool)(await Reset(await MailedCode(), program.AdminPassword))["result"]);
        }

        Assert.False((bool)wrongCode["result"]);
        Assert.True((bool)valid["result"]);
        Assert.False((bool)tooShort["result"]);
        Assert.True((bool)reset["result"]);
        Assert.Equal((false, "Code is not valid"), ((bool)again["result"], (string)again["message"]));
        Assert.True((bool)withNew["authorized"]);
        Assert.False((bool)withOld["authorized"]);
        // Signing in with the old password again confirms the restore in the finally block took
        // effect.
        Assert.True((bool)(await BackOffice.Authenticate(program.Http, PlcServerProgram.AdminEmail, program.AdminPassword))["authorized"]);
    }

    [Fact]
    public async Task The_mailed_ban_link_refuses_the_address_and_the_unban_link_serves_it_again()
    {
        // This address is used by no other test, so the failed-login and blocked-address lookups
        // below each find one row.
        const string address = "127.0.0.21";
        using var stranger = BackOffice.From(address, program.Http.BaseAddress);
        // A failed sign-in is suspicious, and mailed with the ban link, once the user has signed
        // in more than seven times and never from that address.
        for (int i = 0; i < 8; i++) await program.SignIn();
        // The failed sign-in comes after eight sign-ins from the default client, so it is the
        // user's first attempt from this address.
        await BackOffice.Authenticate(stranger, PlcServerProgram.AdminEmail, "not-the-password");
        var failedLogin = FailedLoginsFrom(address).Single();
        Assert.Equal("1", failedLogin.Get("issuspicious"));
        // Earlier suspicious-login mails may exist, so the mail is picked by the fl value of this
        // failed login's sid.
        var mail = BackOffice.Mail(program, "Suspicious Login Activity").Single(m => m.Contains("fl=" + failedLogin.Get("sid")));
        var banLink = BackOffice.Match(mail, "href=\"[^\"]*(/remote/\\?action=system-users-failed-logins-ban-ip-address&fl=\\w+)\"");

        // The captured link starts with a slash; trimming it makes the request resolve under the
        // client's base address.
        var ban = await program.Http.GetStringAsync(banLink.TrimStart('/'));
        var banned = await BackOffice.Authenticate(stranger, PlcServerProgram.AdminEmail, program.AdminPassword);
        // The ban applies only to that address, so signing in from the default client still works.
        var fromHere = await BackOffice.Authenticate(program.Http, PlcServerProgram.AdminEmail, program.AdminPassword);
        var block = program.Table("systemusersblockedipaddresses").Query(new() { ["ipaddress"] = address }, 0).Single();
        // The unban link takes the sid of the blocked-address row as its fl value.
        var unban = await program.Http.GetStringAsync("remote/?action=system-users-blocked-ipaddresses-unban&fl=" + block.Get("sid"));
        var unbanned = await BackOffice.Authenticate(stranger, PlcServerProgram.AdminEmail, program.AdminPassword);

        Assert.Contains("The user's IP address has been permanently blocked.", ban);
        Assert.Equal((false, "blocked-ip-address"), ((bool)banned["authorized"], (string)banned["errorcode"]));
        Assert.True((bool)fromHere["authorized"]);
        Assert.Contains("Your request was received successfully.", unban);
        Assert.True((bool)unbanned["authorized"]);
        Assert.Equal(address, (string)unbanned["ip"]);
    }
}

/*
 * Drives the email-queue view through signed-in back-office calls and checks what reaches the SMTP
 * server the test program hosts. ConfigureMail is the shared setup, and each test calls it first:
 * it picks the sending provider in the settings editor, then saves the test server's host and port
 * through the view. Tests that need failed mail stop that server around the sends and restart it
 * in a finally block, because the server is shared by the whole collection. Each test gathers its
 * answers first and asserts on them at the end.
 */
using MimeKit;
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The email queue of the back office (view email-queue): the SMTP settings, the queue's tabs and
/// actions, the templates, and the mail the framework sends, against the tests' SMTP server.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class EmailsTests(PlcServerProgram program)
{
    /// <summary>
    /// Serves as the view name and as the prefix of the view's actions, so View + "-settings" calls
    /// "email-queue-settings".
    /// </summary>
    private const string View = "email-queue";

    /// <summary>
    /// Chooses the sending provider in the settings editor's Emailing tab, then saves the SMTP
    /// server of the tests through the email queue's "Settings"; the answer of that action.
    /// </summary>
    internal static async Task<JObject> ConfigureMail(PlcServerProgram program, BackOfficeViews views)
    {
        // A second client on the same session id, because the editor calls (edit-get, update) go
        // through SignedInBackOffice rather than through views.
        var office = new SignedInBackOffice(program, views.Sid);
        // The inner call reads the cms-settings item's id from its "data", and that id then
        // selects the editor to fetch.
        var editor = await office.Call("edit-get", "cms-settings", (int)(await office.Call("cms-settings-id"))["data"]);
        // Fields are flattened across all tabs; First throws when no tab holds the provider field,
        // so the setup fails before anything is saved.
        var field = editor["data"]["tabs"].SelectMany(t => t["fields"]).First(f => (string)f["field"] == "emailsendingproviderid");
        // An empty search lists the providers, and Single makes the setup fail unless exactly one
        // provider is offered.
        var providers = await office.Call("af-item-search", new() { ["linkid"] = "-1" }, new() { ["spid"] = "email-settings", ["field"] = "emailsendingproviderid", ["search"] = "" });
        // The update goes to the spid and id read from the field itself, not to cms-settings.
        await office.Call("update", (string)field["spid"], (int)field["id"], post: new() { ["field"] = "emailsendingproviderid", ["value"] = (string)providers["data"].Single()["Id"] });
        await views.Open(View);
        // No authentication and no SSL. The first test relies on these settings to deliver its
        // test mail. The answer is returned so that a caller can check its toast.
        return await views.Call(View + "-settings", $"smtpserver={SmtpServer.Host}&smtpport={SmtpServer.Port}&smtpauthtype=NONE&smtpssl=0&emailfromname=PLC Server&replyemail=plc@plc.example");
    }

    /// <summary>
    /// Falls back to the plain-text body when a mail has no HTML part, so content checks work for
    /// either kind of mail.
    /// </summary>
    private static string Text(MimeMessage message) => message.HtmlBody ?? message.TextBody;

    [Fact]
    public async Task Settings_save_the_smtp_server_then_test_mails_reach_it_or_stay_queued_with_their_error_while_it_is_stopped()
    {
        var views = await SignIn(program);
        // One address is for mail that should arrive and one for mail sent while the server is
        // stopped. The Single and Empty checks by address rely on the two being distinct from the
        // addresses other tests use.
        var (to, unsent) = (Unique("ops") + "@plc.example", Unique("night") + "@plc.example");

        var saved = await ConfigureMail(program, views);
        var form = await views.Input(View, "settings");
        // Read right after saving; the test later asserts that no not-configured notification is
        // left.
        var notConfigured = (await views.Call("notifications-get"))["data"].Where(n => ((string)n["typename"]).EndsWith("SMTPNotConfiguredNotification"));
        var testForm = await views.Input(View, "test");
        // The spaces around the address must be ignored, because exactly one mail is later
        // expected at the bare address.
        var sent = await views.Call(View + "-test", "email= " + to + " ");
        // Has no "@", so the answer is an error that echoes the input in square brackets.
        var invalid = await views.Call(View + "-test", "email=ops at plc");
        // Declared outside the try block so that they can be assigned inside it and read after the
        // finally block.
        JObject failed, failedNotification;
        string failedTab;
        // The finally block restarts the server even when a call throws, so later tests in the
        // collection find it running.
        await program.Smtp.Stop();
        try
        {
            failed = await views.Call(View + "-test", "email=" + unsent);
            failedTab = await views.RefreshedTab(View, "FailedToSend");
            // Single expects one summary notification for all failed mail, whose name carries the
            // count.
            failedNotification = (JObject)(await views.Call("notifications-get"))["data"].Single(n => ((string)n["typename"]).EndsWith("FailedToSendNotification"));
        }
        finally
        {
            await program.Smtp.Start();
        }

        Assert.StartsWith("<h1>That worked!</h1>", Toast(saved));
        // All eight fields come in this order, including the username and password, which are
        // never set here.
        Assert.Equal(new[] { "smtpserver", "smtpport", "smtpusername", "smtpserverpassword", "smtpauthtype", "smtpssl", "emailfromname", "replyemail" }, form["fields"].Select(f => (string)f["variable"]));
        Assert.Equal((SmtpServer.Host, SmtpServer.Port.ToString()), ((string)form["fields"][0]["value"], (string)form["fields"][1]["value"]));
        // Saving the settings also sends a test mail to the admin address. Other tests mail that
        // address too, so only the newest mail is checked.
        Assert.Equal("Email Settings Test", program.Smtp.To(PlcServerProgram.AdminEmail).Last().Subject);
        Assert.Empty(notConfigured);
        Assert.Equal("email", (string)testForm["fields"].Single()["variable"]);
        Assert.Equal("The test email was sent successfully.", Toast(sent));
        var mail = Assert.Single(program.Smtp.To(to));
        Assert.Equal(("Email Settings Test", "PLC Server", "plc@plc.example"), (mail.Subject, mail.From.Mailboxes.Single().Name, mail.From.Mailboxes.Single().Address));
        Assert.Contains("This is a test email testing your email settings.", Text(mail));
        Assert.Equal("[ops at plc] is not a valid email address.", (string)invalid["message"]);
        Assert.StartsWith("A general error occured while attempting to send email. Failure sending mail.", (string)failed["message"]);
        // Still empty after the restart, so mail that failed is not delivered on its own.
        Assert.Empty(program.Smtp.To(unsent));
        // The failed row is picked out by the address in its HTML, because the tab also holds
        // other tests' failures.
        var row = Rows(failedTab).Single(r => r.Html.Contains(unsent));
        Assert.Equal("Email Settings Test", row.Fields["Subject"]);
        Assert.StartsWith("A general error occured while attempting to send email. Failure sending mail.", row.Fields["Error Message"]);
        // Any positive count is accepted, because failures left by other tests add up.
        Assert.Matches("^There are [1-9][0-9]* emails that have failed to be sent.$", (string)failedNotification["name"]);
    }

    [Fact]
    public async Task A_failed_mail_is_sent_again_or_deleted_from_its_row_old_mail_is_cleared_and_a_recipient_marked()
    {
        var views = await SignIn(program);
        var (resent, dropped) = (Unique("resent") + "@plc.example", Unique("dropped") + "@plc.example");
        await ConfigureMail(program, views);
        await program.Smtp.Stop();
        try
        {
            // The mail deleted is not the newest, so no later mail is given its id again.
            await views.Call(View + "-test", "email=" + dropped);
            // Sent second, so this is the newest failed mail, and it is the one resent.
            await views.Call(View + "-test", "email=" + resent);
        }
        finally
        {
            await program.Smtp.Start();
        }

        var failed = Rows(await views.RefreshedTab(View, "FailedToSend"));
        var (toSend, toDelete) = (failed.Single(r => r.Html.Contains(resent)), failed.Single(r => r.Html.Contains(dropped)));
        // The action name is built from the row, and the row's id is passed as linkid.
        var send = await views.Call(toSend.Action("-send"), "linkid=" + toSend.Id);
        var delete = await views.Call(toDelete.Action("-delete"), "linkid=" + toDelete.Id);
        var failedAfter = Rows(await views.RefreshedTab(View, "FailedToSend"));
        // After the resend the mail appears among the sent emails with the same id, while the
        // deleted one does not.
        var sentTab = Rows(await views.RefreshedTab(View, "sent-emails"));
        var oldForm = await views.Input(View, "DeleteOld");
        // A value of 0 days is refused as invalid. A value of 1 day clears nothing, because all
        // the mail here is newer than a day, and the resent mail is still listed afterwards.
        var none = await views.Call(View + "-DeleteOld", "", new() { ["days"] = "0" });
        var old = await views.Call(View + "-DeleteOld", "", new() { ["days"] = "1" });
        var kept = Rows(await views.RefreshedTab(View, "sent-emails"));

        // The email view is addressed by appid, using the id the row had in the queue.
        var q = "appid=" + toSend.Id;
        var email = await views.Open("email-view", q);
        var recipient = Rows(await views.Tab("email-view", "recipients", q)).Single();
        // Sending active=0 for column 0 unmarks the recipient, which was marked before.
        await views.Call("email-view-toggle", $"{q}&tab=recipients&column=0&linkid={recipient.Id}&active=0");
        var unmarked = Rows(await views.Tab("email-view", "recipients", q)).Single();

        Assert.Equal("OK", (string)send["status"]);
        Assert.Single(program.Smtp.To(resent));
        Assert.Equal("OK", (string)delete["status"]);
        Assert.Empty(program.Smtp.To(dropped));
        Assert.DoesNotContain(failedAfter, r => r.Id == toSend.Id || r.Id == toDelete.Id);
        Assert.Contains(sentTab, r => r.Id == toSend.Id);
        Assert.DoesNotContain(sentTab, r => r.Id == toDelete.Id);
        // The form proposes 90 days as its default.
        Assert.Equal(("days", "90"), ((string)oldForm["fields"].Single()["variable"], (string)oldForm["fields"].Single()["value"]));
        Assert.Equal("Invalid value entered.", (string)none["message"]);
        Assert.Equal("You just cleared out 0 old emails.", Toast(old));
        Assert.Contains(kept, r => r.Id == toSend.Id);
        Assert.Equal("Email Settings Test", (string)email["WindowTitle"]);
        Assert.Equal(new[] { "recipients" }, Tabs(email));
        Assert.Equal((resent, true), (recipient.Fields["Email Address"], recipient.Checked));
        Assert.False(unmarked.Checked);
    }

    [Fact]
    public async Task Templates_are_created_given_and_cleared_a_trigger_opened_and_deleted_and_framework_mail_goes_out()
    {
        var views = await SignIn(program);
        // BackOfficeRequests provides the Edit call used to open the template.
        var office = new BackOfficeRequests(program, views.Sid);
        var name = Unique("welcome");
        await ConfigureMail(program, views);

        var form = await views.Input(View, "create-template");
        // The unique name is what lets Row pick out this template by its Internal Name.
        await views.Call(View + "-create-template", $"name={name}&subject=Welcome aboard&body=<p>Hello</p>");
        var template = Row(await views.RefreshedTab(View, "templates"), "Internal Name", name);
        // The view's generic input action, given appaction, returns the assign-hook form and its
        // single triggertype field.
        var triggerForm = await views.Call(View + "-input", $"appaction={View}-assign-hook&linkid={template.Id}");
        // A trigger type that does not exist is refused with "Trigger not found."
        var unknown = await views.Call(template.Action("-assign-hook"), $"linkid={template.Id}&triggertype=Selmelio.Module.SolriVan.NoSuchTrigger");
        // Removing a trigger from a template that has none still answers OK.
        var removed = await views.Call(template.Action("-remove-hook"), $"linkid={template.Id}");
        // No template is expected with id 999999, so the answer is "Template not found."
        var missing = await views.Call(View + "-remove-hook", "linkid=999999");
        var opened = await office.Edit("email-templates", template.Id);
        // The template is deleted only with sure=1, and afterwards it is missing from the
        // refreshed templates tab.
        var deleted = await views.Call(template.Action("-delete-button"), $"sure=1&spid=email-templates&linkid={template.Id}");
        var templates = Rows(await views.RefreshedTab(View, "templates"));
        // Posted without a session through the plain HTTP client. The password-reset mail that
        // results is sent by the framework itself, not from a template.
        await BackOffice.Post(program.Http, "argylefox-forgot-password", ("username", PlcServerProgram.AdminEmail));

        Assert.Equal(new[] { "name", "subject", "body" }, form["fields"].Select(f => (string)f["variable"]));
        Assert.Equal(("Welcome aboard", ""), (template.Fields["E-Mail Subject Line"], template.Fields["Trigger"]));
        Assert.Equal("triggertype", (string)triggerForm["data"]["fields"].Single()["variable"]);
        Assert.Equal("Trigger not found.", (string)unknown["message"]);
        Assert.Equal("OK", (string)removed["status"]);
        Assert.Equal("Template not found.", (string)missing["message"]);
        Assert.Equal("OK", (string)opened["status"]);
        Assert.Equal("OK", (string)deleted["status"]);
        Assert.DoesNotContain(templates, r => r.Id == template.Id);
        var reset = program.Smtp.To(PlcServerProgram.AdminEmail).Last();
        Assert.Equal("Password Reset", reset.Subject);
        // The reset code is eight characters, each an uppercase letter or a digit.
        Assert.Matches("Your password reset code is: <strong>[A-Z0-9]{8}</strong>", Text(reset));
    }
}

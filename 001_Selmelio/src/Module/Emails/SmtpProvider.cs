/*
 * SMTP implementation of the email sending provider, with its settings kept in datastore fields.
 * ToInput builds the admin form, and ReceiveInput validates and saves that form and then sends a
 * test email. Sender delivers a message through System.Net.Mail, using one SmtpClient and a
 * separate MailMessage, built by To, for every recipient not yet marked sent. A later retry
 * therefore reaches only the recipients that failed. Send errors are collected rather than thrown,
 * and their combined text becomes the failed result.
 */
using System.Net;
using System.Net.Mail;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using static Selmelio.Sitepages.CMS.WebsiteStringExtensions;

namespace Selmelio.Module.Emails;

/// <summary>
/// An SMTP Provider.
/// </summary>
public class SmtpProvider(DatastoreItem item) : EmailSendingProvider(item) {
	/// <summary>
	/// Gets the SMTP server.
	/// </summary>
	public string? SmtpServer => Data.Get("smtpserver");
	/// <summary>
	/// Gets the SMTP port.
	/// </summary>
	public int SmtpPort => Data.Get<int>("smtpport").OrDefault(25);
	/// <summary>
	/// Gets the SMTP username.
	/// </summary>
	public string? SmtpUserName => Data.Get("smtpusername");
	/// <summary>
	/// Gets the SMTP password.
	/// </summary>
	public string? SmtpPassword => Data.Get("smtpserverpassword");
	/// <summary>
	/// Gets the SMTP authentication type.
	/// </summary>
	public string SmtpAuthType => Data.Get("smtpauthtype").ToUpperInvariant().OrDefault("NONE");
	/// <summary>
	/// Gets whether SSL is enabled.
	/// </summary>
	public bool IsSmtpSslEnabled => Data.Get<bool>("smtpssl");
	/// <summary>
	/// Gets whether this instance has been configured.
	/// </summary>
	public override bool IsConfigured(out string errorMessage) {
		// Only the server name is required here; the port defaults to 25 and the From address to
		// noreply at the site's domain.
		if(SmtpServer.IsEmpty()) {
			errorMessage = "SMTP server is not configured";
			return false;
		}
		errorMessage = null;
		return true;
	}
	/// <summary>
	/// Gets/Sets the semi-colon delimited list of emails that should
	/// get all emails sent in development mode.
	/// </summary>
	public string DeveloperEmailAddresses {
		get {
			return Data.Get("developeremailaddresses");
		}
		set {
			Data.Update("developeremailaddresses", value);
		}
	}
	/// <summary>
	/// Adds stuff to Argyle Fox's leaf editor's settings tab.
	/// </summary>
	public override void AddTo(EditorTab tab) {
		tab.AddFields(Spid, Id,
			new TextField("emailfromname", "From Name"),
			new TextField("replyemail", "From Email"),
			new HtmlField("template", "Email Template")
		);
		// The redirect list is only offered in development mode, matching To, which only reroutes
		// mail there.
		if (WEBSITE.ENVIRONMENT.IsDevelopment) {
			tab.AddFields(Spid, Id,
				new TextField("developeremailaddresses", "Developer Email Addresses")
				{ Description = "All emails will be re-routed to these email addresses while the instance is in development mode.<br />Separate each with a semi-colon." }
			);
		}
	}
	/// <summary>
	/// Accepts input from Argyle Fox.
	/// </summary>
	public override bool ReceiveInput(ArgyleFoxRequest req, out string? errorMessage) {
		// Fields are gathered into one dictionary and written in a single update only after every
		// check passes, so a rejected form leaves the stored settings untouched.
		Dictionary<string, string?> data = [];
		// host
		var host = req.Q("smtpserver");
		if(host.IsEmpty()) {
			errorMessage = "A host is required.";
			return false;
		}
		data["smtpserver"] = host;
		// port
		var port = req.QInt("smtpport");
		// The accepted range is 1 to 65534: 587 passes, while 0 or 65535 returns "Invalid port.".
		if (port < 1 || port > 65534) {
			errorMessage = "Invalid port.";
			return false;
		}
		data["smtpport"] = port.ToString();
		// auth type
		var authType = req.Q("smtpauthtype");
		if(authType.IsEmpty()) {
			errorMessage = "An authentication mechanism is required.";
			return false;
		}
		data["smtpauthtype"] = authType;
		// smtpssl
		data["smtpssl"] = req.QInt("smtpssl").ToString();
		// username
		var username = req.Q("smtpusername");
		// The comparison is exact, so only the literal "NONE" offered by the form skips the
		// username requirement.
		if (authType != "NONE" && username.IsEmpty()) {
			errorMessage = "A username is required.";
			return false;
		}
		data["smtpusername"] = username;
		// fromname
		var fromname = req.Q("emailfromname");
		if (fromname.IsEmpty()) {
			errorMessage = "A From name is required.";
			return false;
		}
		data["emailfromname"] = fromname;
		// replyemail
		var replyto = req.Q("replyemail");
		if(replyto.IsEmpty() || !replyto.IsEmail()) {
			errorMessage = "A From Email address is required.";
			return false;
		}
		data["replyemail"] = replyto;
		// password
		if(!req.Q("smtpserverpassword").IsEmpty()) {
			data["smtpserverpassword"] = req.Q("smtpserverpassword");
		}
		// Settings are saved before the test email, so they stay stored even when the test fails
		// and false is returned; the test goes to the signed-in user's address.
		Data.Update(data, out string _);
		if(!Test(req.Session.User.Email, out errorMessage)) {
			return false;
		}
		errorMessage = null;
		return true;
	}



	public override Input ToInput() {
		var input = new Input {
			Title = "SMTP Settings",
			LoadingText = "Updating SMTP Settings...",
			Width = 1000
		};
		input.AddField("Host", InputFieldTypes.Text, "smtpserver", SmtpServer);
		input.AddField("Port", InputFieldTypes.Number, "smtpport", SmtpPort.ToString());
		input.AddField("Username", InputFieldTypes.Text, "smtpusername", SmtpUserName).IsRequired = false;
		input.AddField("Change Password (Leave blank if you don't want to change it)", InputFieldTypes.Password, "smtpserverpassword").IsRequired = false;
		var authType = input.AddField("Authentication Mechanism", InputFieldTypes.Select, "smtpauthtype", SmtpAuthType);
		authType.AddOption("None", "NONE");
		authType.AddOption("Login (if unsure, use this one)", "LOGIN");
		var useSSL = input.AddField("Use SSL?", InputFieldTypes.Select, "smtpssl", IsSmtpSslEnabled.ToInteger().ToString());
		useSSL.AddOption("No", "0");
		useSSL.AddOption("Yes", "1");
		input.AddField("From Name", InputFieldTypes.Text, "emailfromname", FromName);
		input.AddField("From Email Address", InputFieldTypes.Text, "replyemail", FromEmail);
		return input;
	}
	/// <summary>
	/// Sends an email.
	/// </summary>
	protected override Task<AsyncResult> Sender(Email message) {
		// The client is disposed when Sender returns, after every recipient has been tried.
		using var client = new SmtpClient(SmtpServer, SmtpPort) {
			UseDefaultCredentials = false,
			Credentials = new NetworkCredential(SmtpUserName, SmtpPassword),
			DeliveryMethod = SmtpDeliveryMethod.Network
		};
		// Credentials are set up front for LOGIN and cleared here for any other auth type, so NONE
		// connects without credentials.
		if(SmtpAuthType != "LOGIN") {
			client.UseDefaultCredentials = false;
			client.Credentials = null;
		}
		client.EnableSsl = IsSmtpSslEnabled;
		var errors = new List<string>();
		// Unsent() yields only recipients not yet marked sent; marking each success means a repeat
		// send of the same message skips them.
		foreach (var r in message.Recipients.Unsent()) {
			// Each catch logs, records the exception and moves on, so one failing recipient does
			// not stop the others.
			try {
				using var mail = To(message, r);
				client.Send(mail);
				r.IsSent = true;
			} catch (WebException wex) {
				string nex = $"A network error occured while attempting to send email. " + wex.Message;
				Logger.Important($"{nex}, to={r.EmailAddress}, subject={message.Subject}");
				errors.Add(nex);
				WEBSITE.Exceptions.Add(wex);
			} catch (System.Net.Sockets.SocketException sex) {
				string nex = $"A socket error occured while attempting to send email. " + sex.Message;
				Logger.Important($"{nex}, to={r.EmailAddress}, subject={message.Subject}");
				errors.Add(nex);
				WEBSITE.Exceptions.Add(sex);
			} catch (Exception ex) {
				string nex = $"A general error occured while attempting to send email. " + ex.Message;
				Logger.Important($"{nex}, to={r.EmailAddress}, subject={message.Subject}");
				errors.Add(nex);
				WEBSITE.Exceptions.Add(ex);
			}
		}
		// With two failed recipients the result text is both messages joined by a space; if every
		// recipient succeeds, a true result is returned.
		if (errors.Any()) {
			return Task.FromResult<AsyncResult>(new(string.Join(" ", errors)));
		}
		else {
			return Task.FromResult<AsyncResult>(new(true));
		}
	}
	/// <summary>
	/// Builds a mail message.
	/// </summary>
	private MailMessage To(Email message, EmailRecipient recipient) {
		// The message's own From address and name win; empty ones fall back to this provider's
		// FromEmail and FromName.
		var mail = new MailMessage {
			From = new MailAddress(message.FromAddress.OrDefault(FromEmail), message.FromName.OrDefault(FromName)),
			Subject = message.Subject,
			IsBodyHtml = !message.IsPlainText,
			Body = message
				.Body
				.ReplacePlaceholder("protocolanddomain", WEBSITE.ENVIRONMENT.ProtocolAndDomain())
		};
		// In development with addresses set, the real recipient is replaced: a list of two
		// semicolon-separated addresses yields two To entries. A note naming the intended
		// recipient is appended to the body.
		if (WEBSITE.ENVIRONMENT.IsDevelopment && !DeveloperEmailAddresses.IsEmpty()) {
			mail.Body += $"<div>This email was redirected to {DeveloperEmailAddresses} instead of [{recipient.EmailAddress}]</div>";
			foreach (var email in DeveloperEmailAddresses.Split(';')) {
				mail.To.Add(email);
			}
		} else {
			mail.To.Add(recipient.EmailAddress);
		}
		if(!message.ReplyToAddress.IsEmpty() && message.ReplyToAddress.IsEmail()) {
			mail.ReplyToList.Add(message.ReplyToAddress);
		}
		// Attachments whose file is missing are skipped, and one that fails to load is logged
		// while the email is still built without it.
		foreach(var a in message.Attachments.All.Where(a => a.IsValid)) {
			try {
				mail.Attachments.Add(new Attachment(WEBSITE.FILESYSTEM.castLocalFile(a.Url)));
			} catch (Exception ex) {
				WEBSITE.Exceptions.Add(ex);
				Logger.Important($"Could not add attachment to email: {a.Url} re: {message.Subject}", ex);
			}
		}	
		return mail;
	}
	/// <summary>
	/// Tests the connection.
	/// </summary>
	private bool Test(string toEmail, out string errorMessage) {
		Email email = WEBSITE.EmailsAPI().Emails.Create("Email Settings Test", "This is a test email testing your email settings.", toEmail);
		if (!email.Send(out errorMessage)) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// Stamps new records' "__typename__" with SmtpProvider's full type name, which Name later
	/// compares against the runtime type.
	/// </summary>
	public class SmtpProviderModel : EmailSendingProvider.Model {
		public SmtpProviderModel() : base(typeof(SmtpProvider)) { }
	}
}

using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

/// <summary>
/// The email queue: every email made, sent or not, with their recipients and attachments.
/// </summary>
public class Emails : OfItems<Email, Email.Model> {
	private API API { get; }

	public Emails(API api) : base(api.WEBSITE, Email.Spid) {
		API = api;
		_Recipients = ApplicationExtensions.GetLazy(() => new EmailsRecipients(API));
		_Attachments = ApplicationExtensions.GetLazy(() => new EmailsAttachments(API));
	}

	public override Email CreateInstance(DatastoreItem datastoreItem) => new(API, datastoreItem);

	private Lazy<EmailsRecipients> _Recipients { get; }
	public EmailsRecipients Recipients => _Recipients.Value;

	private Lazy<EmailsAttachments> _Attachments { get; }
	public EmailsAttachments Attachments => _Attachments.Value;

	/// <summary>
	/// Queues an email to one address or several (separated by semicolons or commas). The body is
	/// put in the site's email template, followed by its signature.
	/// </summary>
	public Email Create(string subject, string body, string toEmail) {
		var email = Create(new Email.Model(subject, Compose(body)));
		foreach (var address in (toEmail ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
			email.Recipients.Add(address);
		}
		return email;
	}

	/// <summary>
	/// Deletes the emails with their recipients and attachments.
	/// </summary>
	public override bool Delete(Email[] emails, out string errorMessage) {
		foreach (var email in emails) {
			if (!Recipients.Delete(email.Recipients.All.ToArray(), out errorMessage)) return false;
			if (!Attachments.Delete(email.Attachments.All.ToArray(), out errorMessage)) return false;
		}
		return base.Delete(emails, out errorMessage);
	}

	/// <summary>
	/// The body with the signature, in the template where it holds {BODY}; without a template,
	/// the body and signature alone.
	/// </summary>
	private string Compose(string body) {
		var content = (body ?? string.Empty) + API.Settings.EmailSignature;
		var template = API.Settings.Template;
		if (template.IsEmpty()) return content;
		var at = template.IndexOf(Settings.BodyTag, StringComparison.OrdinalIgnoreCase);
		if (at < 0) return template + content;
		return template.Substring(0, at) + content + template.Substring(at + Settings.BodyTag.Length);
	}
}

using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Emails;

/// <summary>
/// One address an email is sent to, with whether it has been reached.
/// </summary>
public class EmailRecipient : OfItem {
	public const string Spid = "email-queue-recipient";
	public const string ParentIdKey = "categoryid";

	public EmailRecipient(DatastoreItem item) : base(item) {
	}

	public string EmailAddress => Name;
	public int EmailId => Data.Get<int>(ParentIdKey);
	public bool IsSent {
		get => Data.Get<bool>("issent");
		set => DatastoreItem.Update("issent", value);
	}

	public class Model : OfItemData<EmailRecipient> {
		public Model(Email email, string emailAddress) {
			EmailId = email.Id;
			EmailAddress = emailAddress;
		}
		[JsonProperty(ParentIdKey)] public int EmailId { get; }
		[JsonProperty("name")] public string EmailAddress { get; set; }
	}
}

/// <summary>
/// Every recipient of every email.
/// </summary>
public class EmailsRecipients : OfItems<EmailRecipient, EmailRecipient.Model> {
	public EmailsRecipients(API api) : base(api.WEBSITE, EmailRecipient.Spid) {
	}
	public override EmailRecipient CreateInstance(DatastoreItem datastoreItem) => new(datastoreItem);
}

/// <summary>
/// The recipients of one email.
/// </summary>
public class EmailRecipients : OfItemsCategory<Email, EmailRecipient, EmailRecipient.Model> {
	public EmailRecipients(Email email) : base(email, email.API.Emails.Recipients, EmailRecipient.ParentIdKey) {
	}

	/// <summary>
	/// The recipients the email has not reached yet.
	/// </summary>
	public EmailRecipient[] Unsent() => All.Where(r => !r.IsSent).ToArray();

	public EmailRecipient Add(string emailAddress) => Create(new EmailRecipient.Model(Parent, emailAddress.Trim()));
}

/// <summary>
/// Every attachment of every email.
/// </summary>
public class EmailsAttachments : OfItems<EmailAttachment, EmailAttachment.Model> {
	private API API { get; }
	public EmailsAttachments(API api) : base(api.WEBSITE, EmailAttachment.Spid) {
		API = api;
	}
	public override EmailAttachment CreateInstance(DatastoreItem datastoreItem) => new(API, datastoreItem);
}

/// <summary>
/// The files attached to one email.
/// </summary>
public class EmailAttachments : OfItemsCategory<Email, EmailAttachment, EmailAttachment.Model> {
	public EmailAttachments(Email email) : base(email, email.API.Emails.Attachments, EmailAttachment.ParentIdKey) {
	}

	public EmailAttachment Add(EmailAttachment.Info info) => Create(info.ToModel(Parent));
}

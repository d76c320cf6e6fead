using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Emails;

/// <summary>
/// An email of the queue. It is kept after it is sent; until then it is queued, and the error of
/// its last try is kept with it.
/// </summary>
public class Email : OfItem {
	public const string Spid = "email-queue";
	public API API { get; }

	public Email(API api, DatastoreItem item) : base(item) {
		API = api;
		_Recipients = ApplicationExtensions.GetLazy(() => new EmailRecipients(this));
		_Attachments = ApplicationExtensions.GetLazy(() => new EmailAttachments(this));
	}

	/// <summary>
	/// When the email was made.
	/// </summary>
	public DateTime Date => Data.Get<DateTime>("dateadded");
	public string Subject => Name;
	public string Body => Data.Get("body");
	public bool IsPlainText => Data.Get<bool>("isplaintext");
	/// <summary>
	/// The sender's address and name; when empty the sending provider's own are used.
	/// </summary>
	public string FromAddress => Data.Get("fromaddress");
	public string FromName => Data.Get("fromname");
	public string ReplyToAddress => Data.Get("replyto");
	/// <summary>
	/// Why the last try to send failed; empty once it has been sent.
	/// </summary>
	public string ErrorMessages {
		get => Data.Get("errormessages");
		set => DatastoreItem.Update("errormessages", value ?? string.Empty);
	}
	/// <summary>
	/// True until the email has been sent.
	/// </summary>
	public bool IsQueued {
		get => Data.Get<bool>("isqueued");
		set => DatastoreItem.Update("isqueued", value);
	}
	public bool IsSent {
		get => Data.Get<bool>("issent");
		set => DatastoreItem.Update("issent", value);
	}
	/// <summary>
	/// Set once a user has seen that this email failed, so the failure is not reported again.
	/// </summary>
	public bool IsFailNotificationRead => Data.Get<bool>("isfailnotificationread");

	private Lazy<EmailRecipients> _Recipients { get; }
	public EmailRecipients Recipients => _Recipients.Value;

	private Lazy<EmailAttachments> _Attachments { get; }
	public EmailAttachments Attachments => _Attachments.Value;

	public int NumberOfAttachments => Attachments.All.Count();

	/// <summary>
	/// The addresses the email is for.
	/// </summary>
	public string[] ListOfRecipients => Recipients.All.Select(r => r.EmailAddress).ToArray();

	/// <summary>
	/// Sends the email to the recipients it has not reached yet, through the configured sending
	/// provider. On failure the email stays queued and keeps the reason.
	/// </summary>
	public bool Send(out string errorMessage) {
		var result = API.EmailSendingProviders.Send(this).GetAwaiter().GetResult();
		if (!result) {
			errorMessage = result.ErrorMessage.OrDefault("The email could not be sent.");
			ErrorMessages = errorMessage;
			return false;
		}
		ErrorMessages = string.Empty;
		errorMessage = null;
		return true;
	}

	/// <summary>
	/// Deletes the email with its recipients and attachments.
	/// </summary>
	public bool Delete(out string errorMessage) {
		return API.Emails.Delete(new[] { this }, out errorMessage);
	}

	/// <summary>
	/// Records that the user has seen that this email failed.
	/// </summary>
	public void SetFailNotificationAsRead(User user) {
		DatastoreItem.Update(new Dictionary<string, string> {
			{ "isfailnotificationread", "1" },
			{ "failnotificationreadby", user?.Id.ToString() ?? string.Empty }
		});
	}

	public class Model : OfItemData<Email> {
		public Model(string subject, string body) {
			Subject = subject;
			Body = body;
		}
		[JsonProperty("name")] public string Subject { get; set; }
		[JsonProperty("body")] public string Body { get; set; }
		[JsonProperty("isplaintext")] public bool IsPlainText { get; set; }
		[JsonProperty("fromaddress")] public string FromAddress { get; set; }
		[JsonProperty("fromname")] public string FromName { get; set; }
		[JsonProperty("replyto")] public string ReplyToAddress { get; set; }
		[JsonProperty("dateadded")] public DateTime Date { get; set; } = DateTime.Now;
		/// <summary>
		/// A new email is queued until it is sent.
		/// </summary>
		[JsonProperty("isqueued")] public bool IsQueued { get; set; } = true;
	}
}

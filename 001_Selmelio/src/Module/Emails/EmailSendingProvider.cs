using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Emails;

public abstract class EmailSendingProvider(DatastoreItem datastoreItem) : OfItem(datastoreItem) {
	public const string Spid = "email-settings";
	public override string Name => GetType().FullName != TypeName 
		? $"{TypeName} as {GetType().FullName}" 
		: TypeName;
	public string TypeName => Data.Get("__typename__");
	public string FromName {
		get => Data.Get("emailfromname");
		set {
			Data.Update("emailfromname", value);
		}
	}
	public string FromEmail {
		get => Data.Get("replyemail").OrDefault(() => "noreply@" + WEBSITE.ENVIRONMENT.Domain);
		set {
			Data.Update("replyemail", value);
		}
	}
	/// <summary>
	/// Sends the email.
	/// </summary>
	protected abstract Task<AsyncResult> Sender(Email message);

	/// <summary>
	/// Adds stuff to Argyle Fox's leaf editor's settings tab.
	/// </summary>
	public abstract void AddTo(EditorTab editorTab);
	/// <summary>
	/// Returns an Input obect for Argyle Fox to use to request information.
	/// </summary>
	public abstract Input ToInput();
	/// <summary>
	/// Takes data from Argyle fox and attempts to receive the input.
	/// </summary>
	public abstract bool ReceiveInput(ArgyleFoxRequest req, out string? errorMessage);
	/// <summary>
	/// Returns whether this instance is configured.
	/// </summary>
	public abstract bool IsConfigured(out string errorMessage);
	private bool IsReady(Email email, out string errorMessage) {
		if (email.Subject.IsEmpty()) {
			errorMessage = "No subject was given, so the email could not be sent.";
			return false;
		}
		if (email.Recipients == null) {
			errorMessage = "No recipients were given, so the email could not be sent. subject=" + email.Subject;
			return false;
		}
		if (!email.Recipients.All.Any()) {
			errorMessage = "No recipients were given, so the email could not be sent. subject=" + email.Subject;
			return false;
		}
		errorMessage = null;
		return true;
	}
	/// <summary>
	/// Sends an email.
	/// </summary>
	public async Task<AsyncResult> Send(Email message) {
		if (!IsConfigured(out var errorMessage)) {
			return new("Email sending is not configured because " + errorMessage + ". Please contact your administrator.");
		}
		if (!IsReady(message, out errorMessage)) {
			Logger.Important("Email Not ready: " + errorMessage);
			return new(errorMessage);
		}
		var result = await Sender(message);
		if (!(bool)result) {
			message.IsQueued = true;
			WEBSITE.EmailsAPI().GetFailedToSendNotification().EnableOrDisable();
			return result;
		} else {
			message.IsQueued = false;
			message.IsSent = true;
			return result;
		}
	}
	public class Model(Type type) : OfItemData<EmailSendingProvider> {
		[JsonProperty("__typename__")]
		public string TypeName { get; } = type.FullName;
	}
}

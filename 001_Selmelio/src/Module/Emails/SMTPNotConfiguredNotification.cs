/*
 * Singleton notification that is on whenever the email settings report no configured sending
 * provider, and off once one is configured. Its name is a fixed message. Approve and OK change
 * nothing, while Reject turns it off until the next EnableOrDisable checks the settings again.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Notifications;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

[Singleton]
public class SMTPNotConfiguredNotification : Notification {
	private API API => WEBSITE.EmailsAPI();
	public SMTPNotConfiguredNotification(DatastoreItem item) : base(item) { }

	public override string Name {
		get {
			return "Email sending services are not configured, therefore Argyle Fox is unable to send out any e-mails.";
		}
	}
	public override NotificationType Type => NotificationType.OK;
	public override void AddTo(Editor editor) { }

	public override Task<AsyncResult> Approve(ArgyleFoxRequest req) {
		return Task.FromResult<AsyncResult>(AsyncResult.Success);
    }

    public override Task<AsyncResult> OK(ArgyleFoxRequest req) {
		return Task.FromResult<AsyncResult>(AsyncResult.Success);
    }

    public override Task<AsyncResult> Reject(ArgyleFoxRequest req) {
        IsEnabled = false;
        return Task.FromResult<AsyncResult>(AsyncResult.Success);
    }

    public override void EnableOrDisable() {
		// The problem text from IsConfigured is not used here; only the boolean decides.
		if (!API.Settings.IsConfigured(out var problem)) {
			IsEnabled = true;
			return;
		}
        IsEnabled = false;
    }
	public override Serializable ToSerializable() {
		return base.ToSerializable()
			.AddEditor("email-queue-label", -1);
	}
}

/*
 * Singleton notification that switches itself on when the email settings report no usable sending
 * provider, and off once one is configured. Approve and OK leave it as it is. Reject turns it off
 * until the next EnableOrDisable call checks the settings again. Serializing it attaches the email
 * queue editor label.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Notifications;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

[Singleton]
public class ArchiveNotification : Notification {
	private API API => WEBSITE.EmailsAPI();
	public ArchiveNotification(DatastoreItem item) : base(item) { }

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
	private bool IsRead {
		get => Data.Get<bool>("isread");
		set => DatastoreItem.Update("isread", value);
	}

    public override void EnableOrDisable() {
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

/*
 * Singleton notification that counts emails left queued after a failed send and not yet
 * acknowledged. EmailSendingProvider.Send calls EnableOrDisable after each failed send. That call
 * switches the notification on with the count and the newest failure date, or off when none
 * remain. OK marks every listed failure as read by the current user, so the next count excludes
 * them; Approve and Reject only switch it off.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Notifications;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

[Singleton]
public class FailedToSendNotification : Notification {
	private API API => WEBSITE.EmailsAPI();
	public FailedToSendNotification(DatastoreItem item) : base(item) { }

	public override NotificationType Type => NotificationType.OK;
	public override void AddTo(Editor editor) { }

	public override Task<AsyncResult> Approve(ArgyleFoxRequest req) {
		IsEnabled = false;
		return Task.FromResult<AsyncResult>(AsyncResult.Success);
    }

    public override Task<AsyncResult> OK(ArgyleFoxRequest req) {
        foreach (var fail in GetFails()) {
            fail.SetFailNotificationAsRead(req.Session.User);
        }
        IsEnabled = false;
        return Task.FromResult<AsyncResult>(AsyncResult.Success);
    }

    public override Task<AsyncResult> Reject(ArgyleFoxRequest req) {
		IsEnabled = false;
		return Task.FromResult<AsyncResult>(AsyncResult.Success);
    }
    private Email[] GetFails() {
        return API.Emails.All.Values.Where(em => em.IsQueued && !em.IsFailNotificationRead).ToArray();
    }

    public override void EnableOrDisable() {
        var failures = GetFails();
        if (failures.Length != 0) {
            IsEnabled = true;
            Name = $"There are {failures.Length} emails that have failed to be sent.";
            // Example: failures dated Monday and Wednesday give Wednesday; the list is non-empty
            // here, so FirstOrDefault always finds one.
            Date = (failures.OrderByDescending(f => f.Date).FirstOrDefault()).Date;
        } else {
            IsEnabled = false;
        }
    }
	public override Serializable ToSerializable() {
		return base.ToSerializable()
			.AddEditor("email-queue-label", -1);
	}
}

/*
 * Entry point of the emails module for one website. It holds the emails, templates, triggers,
 * sending providers and settings, and each is created lazily on first access and handed this API
 * so they can reach one another. Settings come from the first item of the settings datastore. The
 * two notification getters fetch or create the module's singleton notifications.
 */
using Selmelio.Module.Notifications;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;
public class API {
	public const string Module = "Emails";
	public iWebsite WEBSITE { get; }
	public API(iWebsite application) {
		WEBSITE = application;
		_Emails = ApplicationExtensions.GetLazy(() => new Emails(this));
		_EmailSendingProviders = ApplicationExtensions.GetLazy(() => new EmailSendingProviders(this));
		_Templates = ApplicationExtensions.GetLazy(() => new Templates(this));
		_Triggers = ApplicationExtensions.GetLazy(() => new Triggers(this));
		_Settings = ApplicationExtensions.GetLazy<Settings>(SettingsGetter);
	}

	private Lazy<Emails> _Emails { get; }
	public Emails Emails { get => _Emails.Value; }

	private Lazy<EmailSendingProviders> _EmailSendingProviders { get; }
	internal EmailSendingProviders EmailSendingProviders { get => _EmailSendingProviders.Value; }

	private Lazy<Templates> _Templates { get; }
	public Templates Templates { get => _Templates.Value; }

	private Lazy<Triggers> _Triggers { get; }
	public Triggers Triggers { get => _Triggers.Value; }

	private Lazy<Settings> _Settings { get; }
	public Settings Settings { get => _Settings.Value; }
	private Settings SettingsGetter() {
		// GetOrCreate and FirstOrCreate mean a fresh website still gets a settings object, backed
		// by a newly created item.
		return new(this, WEBSITE.Datastores.GetOrCreate(Settings.Spid).Items.FirstOrCreate());
	}
	internal FailedToSendNotification GetFailedToSendNotification() {
		return WEBSITE.NotificationsAPI().Notifications.FirstOrCreate<FailedToSendNotification>();
    }
	internal SMTPNotConfiguredNotification GetSMTPNotConfiguredNotification() {
		return WEBSITE.NotificationsAPI().Notifications.FirstOrCreate<SMTPNotConfiguredNotification>();
    }
}

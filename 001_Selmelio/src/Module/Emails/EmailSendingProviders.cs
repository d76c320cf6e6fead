using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

/// <summary>
/// Email Sending providers.
/// </summary>
public class EmailSendingProviders : OfItemsAbstractSingletons<EmailSendingProvider, EmailSendingProvider.Model> {
	private API API { get; }
	/// <summary>
	/// Email Sending providers.
	/// </summary>
	public EmailSendingProviders(API api) : base(api.WEBSITE, EmailSendingProvider.Spid) {
		API = api;
	}
	/// <summary>
	/// Gets the default type. Typically the first item in the collection.
	/// </summary>
	public override Type GetDefaultType() {
		return typeof(SmtpProvider);
	}
	/// <summary>
	/// Gets the provider that's configured.
	/// </summary>
	public bool Get(out EmailSendingProvider provider) {
		if (Get(API.Settings.EmailSendingProviderId, out provider)) {
			return true;
		}
		provider = All.Values.First();
		return true;
	}

	public Task<AsyncResult> Send(Email message) {
		if (!Get(out var provider)) {
			return Task.FromResult(new AsyncResult("Email Provider not found"));
		}
		return provider.Send(message);
    }
	/// <exclude />
	public override EmailSendingProvider Create(Type type) {
		return base.Create(new EmailSendingProvider.Model(type));
	}
}

/*
 * Email settings kept in one item of the "email-settings" store, the same store name the sending
 * providers use. They hold the selected provider id, the signature and the page template. Input,
 * configuration checks and extra editor fields are delegated to the provider that the stored id
 * points to.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

/// <summary>
/// Email settings.
/// </summary>
public class Settings(API api, DatastoreItem item) : OfItem(item) {
	/// <exclude />
	public const string Spid = "email-settings";
	/// <exclude />
	public const string BodyTag = "{BODY}";
	private API API { get; } = api;
	/// <summary>
	/// Id of the email sending provider.
	/// </summary>
	public int EmailSendingProviderId {
		get {
			return Data.Get<int>("emailsendingproviderid");
		}
		set {
			Data.Update("emailsendingproviderid", value);
		}
	}
	public string EmailSignature => Data.Get("signature");
	public string Template { 
		get => TemplateGetter();
	}
	private string TemplateGetter() {
		var data = Data.Get("template");
		// A stored template always gets a {BODY} slot: "<p>Hi</p>" becomes "<p>Hi</p>{BODY}",
		// while "{body}" already counts as present because the check runs on an upper-cased copy.
		// An empty value falls back to the bundled template resource.
		if (!data.IsEmpty()) {
			if(!data.ToUpper().Contains(BodyTag))
				data += BodyTag;
			return data;
		}
		return WEBSITE.RESOURCES.Text("/functions/modules/emails/templates/email.html")!;
	}
/// <exclude />
	public void AddTo(Editor editor) {
		var tab = editor.Tabs
			.Add("Emailing")
			.AddFields(Spid, Id,
				EmailSendingProviderSelector.ToModel("emailsendingproviderid", "Email Sending Provider"),
				SolriVan.FieldTypes.HtmlFullPage.ToModel("template", "Email Template"),
				new HtmlField("signature", "Signature")
			);
		if(GetEmailSendingProvider(out var provider)) {
			provider.AddTo(tab);
		}
	}
	/// <summary>
	/// Looks up the stored id only, with no fallback to the first provider. An unknown id therefore
	/// makes IsConfigured and ReceiveInput fail, while EmailSendingProviders.Send still falls back
	/// to the first provider.
	/// </summary>
	private bool GetEmailSendingProvider(out EmailSendingProvider provider) {
		return API.EmailSendingProviders.Get(EmailSendingProviderId, out provider);
    }
	public Input? Input() {
		if(GetEmailSendingProvider(out var provider)) {
			return provider.ToInput();
		}
		return null;
	}
	public bool ReceiveInput(ArgyleFoxRequest req, out string? errorMessage) {
		if(GetEmailSendingProvider(out var provider)) {
			return provider.ReceiveInput(req, out errorMessage);
        }
        errorMessage = "email sending provider not configured";
		return false;
	}

	public bool IsConfigured(out string? errorMessage) {
		if(GetEmailSendingProvider(out var provider)) {
			return provider.IsConfigured(out errorMessage);
        }
		errorMessage = "no email sending provider is configured";
		return false;
    }

	public bool Test(string toEmail, out string errorMessage) {
		// Creates and sends a real email to the given address; the error from Email.Send becomes
		// the reported error.
		Email email = API.Emails.Create("Email Settings Test", "This is a test email testing your email settings.", toEmail);
		if (!email.Send(out errorMessage)) {
			return false;
		}
		return true;
	}
}

using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

/// <summary>
/// Puts the email settings (the sending provider, the template and the signature) in the site's
/// settings editor, and the email queue in the control panel.
/// </summary>
public class Hooks : WebsiteHooks {
	public Hooks(iWebsite website) : base(website) {
	}

	[Hook("edit-settings")]
	public void OnEditSettings(Editor editor) => WEBSITE.EmailsAPI().Settings.AddTo(editor);

	/// <summary>
	/// Its label datastore is the one the email notifications link to.
	/// </summary>
	[Hook("cms-slider")]
	public void OnSlider(Slider slider) =>
		slider.AdminSettings.Buttons.AddManagementButton("Email Queue", Views.EmailQueue.View.Name, "email-queue-label", "envelope");
}

using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

/// <summary>
/// Puts the email settings (the sending provider, the template and the signature) in the site's
/// settings editor.
/// </summary>
public class Hooks : WebsiteHooks {
	public Hooks(iWebsite website) : base(website) {
	}

	[Hook("edit-settings")]
	public void OnEditSettings(Editor editor) => WEBSITE.EmailsAPI().Settings.AddTo(editor);
}

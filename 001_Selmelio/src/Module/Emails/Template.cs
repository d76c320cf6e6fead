using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Emails;

/// <summary>
/// A reusable email: an internal name, a subject line and a body, and the trigger (if any) it is
/// sent on, kept by the trigger's full name.
/// </summary>
public class Template : OfItem {
	public const string Spid = "email-templates";
	private API API { get; }

	public Template(API api, DatastoreItem item) : base(item) {
		API = api;
	}

	public string Subject => Data.Get("subject");
	public string Body => Data.Get("body");

	/// <summary>
	/// The full name of the trigger; empty when the template has none.
	/// </summary>
	public string TriggerType {
		get => Data.Get("triggertype");
		set => DatastoreItem.Update("triggertype", value ?? string.Empty);
	}

	/// <summary>
	/// The trigger the template is sent on, or null when it has none or it is no longer known.
	/// </summary>
	public Trigger Trigger => TriggerType.IsEmpty() ? null : API.Triggers.Get(TriggerType);

	public class Model : OfItemData<Template> {
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("subject")] public string Subject { get; set; }
		[JsonProperty("body")] public string Body { get; set; }
		[JsonProperty("triggertype")] public string TriggerType { get; set; }
	}
}

/// <summary>
/// The email templates of the site.
/// </summary>
public class Templates : OfItems<Template, Template.Model> {
	private API API { get; }
	public Templates(API api) : base(api.WEBSITE, Template.Spid) {
		API = api;
	}
	public override Template CreateInstance(DatastoreItem datastoreItem) => new(API, datastoreItem);
}

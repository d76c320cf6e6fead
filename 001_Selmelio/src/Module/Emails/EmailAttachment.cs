/*
 * Wraps one stored attachment record of an email, linked to that email through its "categoryid"
 * field, and exposes its file url and name. Info carries a url and filename that ToModel turns
 * into a new record model bound to a given email. Delete hands removal to the module's attachments
 * collection.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Emails;
public class EmailAttachment : Sitepages.CMS.OfItem {
	public const string Spid = "email-queue-attachment";
	public const string ParentIdKey = "categoryid";
	public API API { get; }
	public EmailAttachment(API api, DatastoreItem item) : base(item) {
		API = api;
	}

    public bool IsValid {
        // Both checks must pass: an empty url or a missing file makes the attachment invalid, and
        // SmtpProvider skips invalid attachments.
        get => !Url.IsEmpty() && WEBSITE.FILESYSTEM.fileExists(Url);
    }

    public string Url {
		get => Data.Get("url")!;
	}
	public string Filename {
		get => Data.Get("filename")!;
	}
	public int EmailId {
		get => Data.Get<int>(ParentIdKey);
	}
	public bool Delete(out string? errorMessage) {
		return API.Emails.Attachments.Delete(this, out errorMessage);
	}
	public class Info {
		public string Url { get; set; }
		public string Filename { get; set; }
		public EmailAttachment.Model ToModel(Email email) {
			return new(email)
			{
				Url = Url,
				Filename = Filename
			};
		}
	}
	public class Model : OfItemData<EmailAttachment> {
		[JsonProperty(ParentIdKey)]
		public int EmailId { get; }
		public Model(Email email) {
			EmailId = email.Id;
		}
		[JsonProperty("url")]
		public string Url { get; set; }
		[JsonProperty("filename")]
		public string Filename { get; set; }
	}
}

/*
 * Renders one stored item as a full HTML page. The item supplies the name, clean URL and search
 * words, and subclasses override the virtual getters and supply the inner HTML. ToHtml then fills
 * the page template from the website's pages API. Head tags come from GetHeaderTags, which
 * subclasses extend by calling base and appending Open Graph entries. Most page properties call
 * their getter on every read instead of storing a value.
 */
namespace Selmelio.Module.Pages3
{
	using Selmelio.Core;
	using Selmelio.Sitepages.CMS;
	using System;
	using System.Linq;
	using System.Threading.Tasks;

	public abstract class VirtualPage<T> : VirtualPage, IPage
		where T : OfItem, IPageable
	{
		protected iWebsite WEBSITE { get { return Item.WEBSITE; } }
		/// <summary>
		/// Resolved from the item's website on each access.
		/// </summary>
		private API API => WEBSITE.PagesAPI();

		protected T Item { get; }

		protected abstract Task<string> GetInnerHtml();

		protected VirtualPage(T data)
		{
			Item = data;
		}

		public string Name => Item.Name;
		public string Title => GetTitle();
		public string Slug => GetCleanUrl(Item);
		public string Description => GetDescription();
		public string Keywords => GetKeywords();
		public string ThemeColor => GetThemeColor();
		public string ImageUrl => GetImageUrl();
		public string Locale => GetLocale();
		public int ImageWidth { get; protected set; }
		public int ImageHeight { get; protected set; }
		public OpenGraphTypes OpenGraphType { get; protected set; }
		public bool IsBlockedFromSearchEngines { get; protected set; }
		public DatastoreItem DatastoreItem => Item.DatastoreItem;

		protected virtual string GetCleanUrl(T item) => item.CleanUrl;
		/// <summary>
		/// The item name, a space and the site's PageTitleSuffix: name "Oak Chair" with suffix
		/// "Shop" gives "Oak Chair Shop".
		/// </summary>
		protected virtual string GetTitle() => Name + " " + API.Settings.PageTitleSuffix;
		protected virtual string GetImageUrl() => string.Empty;
		protected virtual string GetAuthor() => DefaultAuthor;
		public virtual void Invalidate() { }
		public virtual DICT ToDict() => new DICT();
		public virtual string ToDraftPreview() => string.Empty;


		protected virtual string GetDescription() => string.Empty;
		/// <summary>
		/// Joins the item's search words with single spaces.
		/// </summary>
		protected virtual string GetKeywords() => Item.WordsToSearch().Join(" ");
		protected virtual string GetThemeColor() => "#FFFFFF";
		protected virtual string GetLocale() => "en_US";

		/// <summary>
		/// The pages API chooses the template for this page, and then each named placeholder is
		/// replaced. The inner HTML goes through Page.GetWrapper before it fills "data", a null
		/// ImageUrl becomes an empty string, and "type" takes the enum name with each "__" turned
		/// into ".".
		/// </summary>
		public virtual async Task<string> ToHtml()
		{
			var headers = API.Pages.Headers;
			var template = API.Pages.TemplateFor(this);
			var innerHtml = await GetInnerHtml();

			return template
				.ReplacePlaceholder("data", Page.GetWrapper(innerHtml))
				.ReplacePlaceholder("page-head-tags", GetHeaders())
				.ReplacePlaceholder("title", Title)
				.ReplacePlaceholder("headers-css", headers.ToHtmlCss())
				.ReplacePlaceholder("headers-js", headers.ToHtmlJs(Slug))
				.ReplacePlaceholder("headers-other", headers.OtherHtml())
				.ReplacePlaceholder("description", Description)
				.ReplacePlaceholder("keywords", Keywords)
				.ReplacePlaceholder("author", GetAuthor())
				.ReplacePlaceholder("imageurl", ImageUrl ?? "")
				.ReplacePlaceholder("imagewidth", ImageWidth)
				.ReplacePlaceholder("imageheight", ImageHeight)
				.ReplacePlaceholder("locale", Locale)
				.ReplacePlaceholder("type", OpenGraphType.ToName().DoReplace("__", "."))
				.ReplacePlaceholder("themecolor", GetThemeColor())
				.OrDefault("template is empty");
		}

		/// <summary>
		/// Puts a title element on its own line before the meta tags.
		/// </summary>
		protected string GetHeaders() =>
			$"<title>{Title}</title>{Environment.NewLine}" + GetHeaderTags().ToHtml();

		/// <summary>
		/// Common name and http-equiv tags come first, then og:image only for a non-empty ImageUrl,
		/// then og:title, og:description, og:locale and og:site_name, which reuses PageTitleSuffix.
		/// </summary>
		protected virtual HtmlHeadersMetaTags GetHeaderTags()
		{
			var tags =
				new HtmlHeadersMetaTags()
					.Add("name", "description", "content", Description)
					.Add("name", "keywords", "content", Keywords)
					.Add("name", "apple-mobile-web-app-title", "content", Title)
					.Add("name", "mobile-web-app-title", "content", Title)
					.Add("name", "theme-color", "content", ThemeColor)
					.Add("name", "author", "content", GetAuthor())
					.Add("name", "viewport", "content", HeadTagBuilder.MetaViewPort)
					.Add("http-equiv", "Content-Type", "content", "text/html; charset=utf-8")
					.Add("http-equiv", "X-UA-Compatible", "content", "IE=EDGE;")
					.Add("name", "apple-mobile-web-app-capable", "content", "yes")
					.Add("name", "apple-mobile-web-app-status-bar-style", "content", "black-translucent")
					.Add("name", "mobile-web-app-capable", "content", "yes")
					.Add("name", "mobile-web-app-status-bar-style", "content", "black-translucent")
					.Add("name", "format-detection", "content", "telephone=no");

			// og Flags
			if (!ImageUrl.IsEmpty())
				tags.Add("property", "og:image", "content", ImageUrl);

			tags
				.Add("property", "og:title", "content", Title)
				.Add("property", "og:description", "content", Description)
				.Add("property", "og:locale", "content", Locale)
				.Add("property", "og:site_name", "content", API.Settings.PageTitleSuffix);

			return tags;
		}

		public virtual string ToJavaScript() => string.Empty;
	}
}

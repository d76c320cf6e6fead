/*
 * Renders an item action as a text link rather than an icon, filling the template's text
 * placeholder from GetText and falling back to a faded label.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class TextAction<TRequest, T> : InternalAction<TRequest, T>
		where TRequest : class, iWebsiteRequest
		where T : class, iItem {
		/// <summary>
		/// This will return the text to be displayed in the option HTML item.
		/// </summary>
		public abstract string GetText(T item);

		public TextAction(View<TRequest> view) : base(view) {
			ButtonTemplate = TextButtonTemplate;
		}

		public bool AllowBlankHtml { get; set; }
		/// <summary>
		/// Empty text is kept as it is only when AllowBlankHtml is set; otherwise a small faded
		/// Label is shown, so the link stays visible.
		/// </summary>
		private string _GetText(T item) {
			string s = GetText(item);
			if (!s.IsEmpty()) {
				return s;
			}
			if (AllowBlankHtml) {
				return s;
			}
			return "<em style=\"font-size:9px; opacity:0.5;\">" + Label + "</em>";
		}

		public override string ToHtml(string template, T item) {
			// The text placeholder is filled after the base fills id, name, spid and the download
			// flag.
			return base.ToHtml(template, item).ReplacePlaceholder("text", _GetText(item));
		}
	}
}

/*
 * Renders an item action as a text link, like TextAction, but builds directly on Action<TRequest,
 * T>, so Execute is left to the concrete subclass.
 */
using System;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class TextActionAsync<TRequest, T> : Action<TRequest, T>
		where TRequest : class, iWebsiteRequest
		where T : class, iItem {
		/// <summary>
		/// This will return the text to be displayed in the option HTML item.
		/// </summary>
		public abstract string GetText(T item);

		public TextActionAsync(View<TRequest> view) : base(view) {
			ButtonTemplate = TextButtonTemplate;
		}

		public bool AllowBlankHtml { get; set; }
		/// <summary>
		/// When GetText returns empty and AllowBlankHtml is false, a small faded copy of Label is
		/// shown instead, so the link stays visible.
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
			// The base fills the item's fields first, then the text placeholder gets the chosen
			// text.
			return base.ToHtml(template, item).ReplacePlaceholder("text", _GetText(item));
		}
	}
}

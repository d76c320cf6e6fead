/*
 * Base for virtual pages typed as Open Graph articles: subclasses supply the dates, author,
 * section and tags, which are appended as og:article meta tags after the common page tags.
 */
namespace Selmelio.Module.Pages3
{
	using Selmelio.Core;
	using Selmelio.Sitepages.CMS;
	using System;


	public abstract class VirtualArticlePage<T> : VirtualPage<T>
		where T : OfItem, IPageable
	{
		protected VirtualArticlePage(T data)
			: base(data)
		{
			OpenGraphType = OpenGraphTypes.article;
		}

		protected abstract DateTime GetPublishedTime();
		protected abstract DateTime GetModifiedTime();
		protected abstract DateTime GetExpirationTime();
		protected abstract string GetArticleAuthor();
		protected abstract string GetSection();
		protected abstract string[] GetTags();

		/// <summary>
		/// Dates are written with ToIso8601, and the expiration time is always emitted, so every
		/// subclass supplies one.
		/// </summary>
		protected override Selmelio.Sitepages.CMS.HtmlHeadersMetaTags GetHeaderTags()
		{
			var tags =
				base.GetHeaderTags()
				.Add("property", "og:article:published_time", "content", GetPublishedTime().ToIso8601())
				.Add("property", "og:article:modified_time", "content", GetModifiedTime().ToIso8601())
				.Add("property", "og:article:expiration_time", "content", GetExpirationTime().ToIso8601())
				.Add("property", "og:article:author", "content", GetArticleAuthor())
				.Add("property", "og:article:section", "content", GetSection());

			// Each tag becomes its own og:article:tag entry; an empty array adds none.
			foreach (var tag in GetTags())
				tags.Add("property", "og:article:tag", "content", tag);

			return tags;
		}
	}
}

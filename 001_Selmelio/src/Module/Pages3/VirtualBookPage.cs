/*
 * Base for virtual pages typed as Open Graph books, adding author, ISBN, release date and tags as
 * og:book meta tags.
 */
namespace Selmelio.Module.Pages3
{
	using Selmelio.Core;
	using Selmelio.Sitepages.CMS;
	using System;


	public abstract class VirtualBookPage<T> : VirtualPage<T>
		where T : OfItem, IPageable
	{
		protected VirtualBookPage(T data)
			: base(data)
		{
			OpenGraphType = OpenGraphTypes.book;
		}


		/// <summary>
		/// These properties call the abstract getters on every read, so their values are not
		/// cached.
		/// </summary>
		public string BookAuthor => GetBookAuthor();
		public string ISBN => GetISBN();
		public DateTime ReleaseDate => GetReleaseDate();
		public string[] Tags => GetTags();

		protected abstract string GetBookAuthor();
		protected abstract string GetISBN();
		protected abstract DateTime GetReleaseDate();
		protected abstract string[] GetTags();

		protected override Selmelio.Sitepages.CMS.HtmlHeadersMetaTags GetHeaderTags()
		{
			var tags =
				base.GetHeaderTags()
				.Add("property", "og:book:author", "content", BookAuthor)
				.Add("property", "og:book:isbn", "content", ISBN)
				.Add("property", "og:book:release_date", "content", ReleaseDate.ToIso8601());

			// One og:book:tag per tag, and none for an empty array.
			foreach (var tag in Tags)
				tags.Add("property", "og:book:tag", "content", tag);

			return tags;
		}
	}
}

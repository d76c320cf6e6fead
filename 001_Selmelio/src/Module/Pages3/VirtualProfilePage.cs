/*
 * Base for virtual pages typed as Open Graph profiles, adding first name, last name, username and,
 * when set, gender as og:profile meta tags.
 */
namespace Selmelio.Module.Pages3
{
	using Selmelio.Sitepages.CMS;
	using Selmelio.Core;


	public abstract class VirtualProfilePage<T> : VirtualPage<T>
		where T : OfItem, IPageable
	{
		protected VirtualProfilePage(T data)
			: base(data)
		{
			OpenGraphType = OpenGraphTypes.profile;
		}

		protected abstract string GetFirstName();
		protected abstract string GetLastName();
		protected abstract string GetUsername();
		protected abstract OpenGraphGenders GetGender();

		/// <summary>
		/// Names and username are added unconditionally; GetGender is called twice, once to test it
		/// and once to write it.
		/// </summary>
		protected override Selmelio.Sitepages.CMS.HtmlHeadersMetaTags GetHeaderTags()
		{
			var tags =
				base.GetHeaderTags()
				.Add("property", "og:profile:first_name", "content", GetFirstName())
				.Add("property", "og:profile:last_name", "content", GetLastName())
				.Add("property", "og:profile:username", "content", GetUsername());

			// The gender tag is written only when a gender is set, so none never reaches the
			// markup.
			if (GetGender() != OpenGraphGenders.none)
				tags.Add("property", "og:profile:gender", "content", GetGender().ToName());

			return tags;
		}
	}
}

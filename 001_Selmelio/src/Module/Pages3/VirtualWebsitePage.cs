/*
 * Base for virtual pages typed as Open Graph websites that keep only the common tags.
 */
namespace Selmelio.Module.Pages3
{
	using Selmelio.Core;
	using Selmelio.Sitepages.CMS;

	public abstract class VirtualWebsitePage<T> : VirtualPage<T>
		where T : OfItem, IPageable
	{
		protected VirtualWebsitePage(T data)
			: base(data)
		{
			OpenGraphType = OpenGraphTypes.website;
		}
	}
}

/*
 * A library section placed on a page, together with its linked item.
 */
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3.Model
{
	public class PageSection : LibrarySection
	{
		[JsonProperty("linkedItem")]
		public LinkedItem LinkedItem { get; set; }
	}
}

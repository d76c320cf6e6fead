/*
 * Carries one CSS string per breakpoint tier (default, small, medium and large), mapped to
 * lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3.Model
{
	public class CssMediaQuery
	{
		[JsonProperty("default")]
		public string Default { get; set; }

		[JsonProperty("small")]
		public string Small { get; set; }

		[JsonProperty("medium")]
		public string Medium { get; set; }

		[JsonProperty("large")]
		public string Large { get; set; }
	}
}

/*
 * A page as bound from JSON, with its name, URL slug and list of sections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3.Model
{
	public class Page
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("slug")]
		public string Slug { get; set; }

		[JsonProperty("sections")]
		public List<PageSection> Sections { get; set; }
	}
}

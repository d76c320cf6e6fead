/*
 * JSON-bound description of a library section for the builder, naming its module, section, item
 * type and selector. Absent JSON fields keep the defaults: shown in the builder, pageable, and a
 * spid id of -1. The other flags default to false, and the strings and the upgrade list default to
 * null.
 */
using System.Collections.Generic;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3.Model
{
	public class LibrarySectionDataModel
	{
		[JsonProperty("module")]
		public string Module { get; set; }

		[JsonProperty("section")]
		public string Section { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }

		[JsonProperty("displayInBuilder")]
		public bool DisplayInBuilder { get; set; } = true;

		[JsonProperty("spid")]
		public string Spid { get; set; }

		[JsonProperty("spidid")]
		public int SpidId { get; set; } = -1;

		[JsonProperty("pageable")]
		public bool IsPageable { get; set; } = true;

		[JsonProperty("oneToOneLink")]
		public bool OneToOneLink { get; set; }

		[JsonProperty("selector")]
		public string Selector { get; set; }

		[JsonProperty("usesPageSpidId")]
		public bool UsesPageSpidId { get; set; }

		[JsonProperty("upgradeFrom")]
		public List<string> UpgradeFromModules { get; set; }
	}
}

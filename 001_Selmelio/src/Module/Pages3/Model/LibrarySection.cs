/*
 * Describes a library section by module and section name, together with its CSS, per-breakpoint
 * CSS and nested container names, all bound to JSON.
 */
using System.Collections.Generic;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3.Model
{
	public class LibrarySection
	{
		[JsonProperty("css")]
		public Dictionary<string, string> Css { get; set; }

		[JsonProperty("cssmediaqueries")]
		public Dictionary<string, CssMediaQuery> CssMediaQueries { get; set; }

		[JsonProperty("nestedcontainers")]
		public List<string> NestedContainers { get; set; }

		private string _Name;
		/// <summary>
		/// Computed once and cached, so later changes to Module or Section do not change Name. An
		/// invalid section caches an empty string.
		/// </summary>
		public string Name => _Name ?? (_Name = NameGetter());
		private string NameGetter()
		{
			if (!IsValid) {
				return "";
			}
			return Module + "/" + Section;
		}

		public bool IsValid => !(Module == null || Section == null);

		[JsonProperty("module")]
		public string Module { get; set; } = "JackRabbit1_5";

		[JsonProperty("section")]
		public string Section { get; set; } = "";
	}
}

/*
 * A JSON tree of linked items, each with a type id, a name, string data and child items.
 */
using System.Collections.Generic;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3.Model
{
	public class LinkedItem
	{
		[JsonProperty("spid")]
		public string Spid { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("data")]
		public Dictionary<string, string> Data { get; set; }

		[JsonProperty("children")]
		public List<LinkedItem> Children { get; set; }

		public bool IsValid()
		{
			// Only a null spid or the "forms-results" spid is rejected, and children are not
			// checked.
			if(Spid == null)
			{
				return false;
			}
			switch(Spid)
			{
				case "forms-results":
					return false;
			}
			return true;
		}
	}
}

/*
 * Base class for the actions of page-section views. Subclasses supply a name, a label and Execute.
 * The JSON-visible flags describe how the action is presented, while the view, the website and the
 * button template are excluded from serialization.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.Pages3.Views.PageSectionView
{
	public abstract class Action : Selmelio.Core.iSerializable
	{
		[JsonProperty("name")]
		public abstract string Name { get; }
		[JsonProperty("label")]
		public abstract string Label { get; }

		[JsonProperty("isButton")]
		public bool IsButton { get; set; } = true;
		[JsonProperty("icon")]
		public string Icon { get; set; } = "cog";

		[JsonProperty("downloadAction")]
		public string DownloadAction { get; set; } = "";


		[JsonIgnore]
        public iView View { get; }
		[JsonIgnore]
		public iWebsite WEBSITE => View.WEBSITE; 
		public const string ActionButtonTemplate = "<a class=\"button\" data-action=\"{ACTION}\" data-spid=\"{SPID}\" data-id=\"{ID}\"><i class=\"fa fa-{ICON}\"></i></a>";
			

		[JsonIgnore]
		public string ButtonTemplate {get;set;} = ActionButtonTemplate;

		public Action(iView view)
		{
			View = view;
		}

		public abstract bool Execute(Request req);


		/// <summary>
		/// Key joins the view's Section and Name with a hyphen. For example, section "gallery" and
		/// name "input" give "gallery-input", the same form as the Base-prefixed keys that
		/// ViewActions stores.
		/// </summary>
		[JsonProperty("key")]
		public string Key => View.Section + "-" + Name;

		[JsonIgnore]
		public virtual string PastTenseActionWord => "Did a " + Label + " on ";

		public virtual Input Input(Request req) => new Input();


		[JsonProperty("containsInput")]
		public bool ContainsInput { get; set; }
		[JsonProperty("isDownload")]
		public bool IsDownload { get; set; }

		/// <summary>
		/// Fills the template's id, name and spid placeholders from the item. ButtonTemplate is not
		/// read here, so callers pass the template themselves.
		/// </summary>
		public string ToHtml(string template, iOfItem item)
		{
			return template.ReplacePlaceholders(new Dictionary<string, string>()
			{
				{ "id" , item.Id.ToString() },
				{ "name" , item.Name },
				{ "spid" , item.GetSpid() }
			});
		}

		public void OnSuccess(Request req, iOfItem item)
		{
		}
	}
}

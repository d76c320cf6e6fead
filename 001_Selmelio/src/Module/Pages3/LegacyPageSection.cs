/*
 * Represents one page section whose settings live in a DatastoreItem: getters read values through
 * Data, and setters write them back with DatastoreItem.Update. The section renders in two ways.
 * One hands the section to the views controller of the pages API, prefixed with AnchorTag. The
 * other fills a plain template from Output, the section's fields, and the CSS classes and styles
 * built from its override flags. A LibrarySection, when present, supplies the icon, fallback
 * templates and link settings, and its ItemSpid together with this section's SpidId locates an
 * attached datastore item. AddTo builds the editor tabs, and LegacySerializable gives a JSON form.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Selmelio.Module.Pages3
{
	public class LegacyPageSection : PageSection
	{
		/// <summary>
		/// LinkedOfItemGetter is wrapped in Cached&lt;iOfItem&gt; here, and LinkedOfItem reads its
		/// Value, so the views controller is not asked for the linked item during construction.
		/// </summary>
		public LegacyPageSection(DatastoreItem datastoreItem) : base(datastoreItem) { _LinkedOfItem = new Cached<iOfItem>(LinkedOfItemGetter); }
		/// <summary>
		/// Resolved through WEBSITE.PagesAPI() on every access instead of being stored in a field.
		/// </summary>
		private API API { get { return WEBSITE.PagesAPI(); } }
		public const string CSS_OVERRIDE_KEY = "style";
		/// <summary>
		/// Returned by AnimationSpeedGetter whenever the stored speed is zero or negative.
		/// </summary>
		public const int DEFAULT_ANIMATION_SPEED = 999;
		/// <summary>
		/// ToHtml(string) applies these entries to the template before it applies the fixed
		/// placeholders such as section and displayname.
		/// </summary>
		public ConcurrentDictionary<string,string> Output { get; } = new ConcurrentDictionary<string, string>();
		#region Public
		/// <summary>
		/// The bool is stored in integer form through ToInteger, and read back with
		/// Data.Get&lt;bool&gt;.
		/// </summary>
		public bool AllowStyleOverride { get => AllowStyleOverrideGetter(); set => DatastoreItem.Update("allowstyleoverride", value.ToInteger()); }
		public override string GetSubTitle()
		{
			// A linked datastore item's name takes precedence over the stored subname. That item
			// is found only when there is a library section with a non-empty ItemSpid, SpidId is
			// at least 1, and the lookup succeeds.
			if(GetLinkedDatastoreItem(out DatastoreItem foreignItem))
				return foreignItem.Name;
			return Data.Get("subname");
		}
		private bool AllowStyleOverrideGetter() => 	Data.Get<bool>("allowstyleoverride");
		public string BackgroundColor => Data.Get("backgroundcolor");
		public string BackgroundImage => Data.Get("backgroundimage");
		public int BorderBottom => Data.Get<int>("borderbottom");
		public int BorderTop => Data.Get<int>("bordertop");
		public int BottomSpacing => Data.Get<int>("bottomspacing");
		/// <summary>
		/// HtmlClasses maps 1 to the dark foreground class and 2 to the light one; any other value
		/// adds no class.
		/// </summary>
		public int ForegroundColor => Data.Get<int>("foregroundcolor");
		public bool AllowSpacingOverride { get => AllowSpacingOverrideGetter(); set => DatastoreItem.Update("allowspacingoverride", value.ToInteger()); }
		public bool UseLocalName
		{
			get => Data.Get<bool>("uselocalname");
			set => DatastoreItem.Update("uselocalname", value.ToInteger());
		}
		private bool AllowSpacingOverrideGetter() => Data.Get<bool>("allowspacingoverride");
		/// <summary>
		/// HtmlClasses and HtmlStyles emit the custom background image and colour only when this is
		/// 1; any other value gives the default background class.
		/// </summary>
		public int NoBackground { get => Data.Get<int>("nobackground"); set => DatastoreItem.Update("nobackground", value); }
		public int TopSpacing => Data.Get<int>("topspacing");
		public string Animation { get => Data.Get("animation"); set => DatastoreItem.Update("animation", value); }
		public int AnimationSpeed { get => AnimationSpeedGetter() ; set=>DatastoreItem.Update("animationspeed", value); }
		/// <summary>
		/// A stored speed of 400 is returned as is, while 0 or -5 returns DEFAULT_ANIMATION_SPEED
		/// (999).
		/// </summary>
		private int AnimationSpeedGetter()
		{
			int speed = Data.Get<int>("animationspeed");
			if (speed > 0) return speed;
			return DEFAULT_ANIMATION_SPEED;
		}
		public double ParallaxRatio { get => Data.Get<double>("parallaxratio"); set => DatastoreItem.Update("parallaxratio", value); }
		public int ParallaxOffset { get => Data.Get<int>("parallaxoffset"); set => DatastoreItem.Update("parallaxoffset", value); }
		public override string GetDisplayNameOverride()
		{
			string displayName = Data.Get("displayname");
			// A stored displayname always wins. When it is empty, the library name is used only if
			// UseLocalName is true; otherwise Section replaces it. With an empty name,
			// UseLocalName false gives Section, and UseLocalName true with no library section
			// leaves the result empty.
			if (displayName.IsEmpty())
			{
				if (LibrarySection != null)
					displayName = LibrarySection.DisplayName;
				if (!UseLocalName)
					displayName = Section;
			}
			return displayName;
		}
		public override void SetDisplayName(string newName)
		{
			base.SetDisplayName(newName);
			// With UseLocalName true, an empty stored name makes GetDisplayNameOverride fall back
			// to the library section's name instead of Section.
			UseLocalName = true;
		}
		public override string IconResourcePath()
		{
			if (LibrarySection != null)
				return LibrarySection.Icon;
			return string.Empty;
		}
		/// <summary>Uses the module controller to render a view and formats it for printing onto a page. This method is not for regular use.</summary>
		public override string ToHtml(Page page, string template)
		{
			return new StringBuilder(AnchorTag).Append(API.ViewsControllers.ToHtml(this, page)).ToString();
		}
		public override string ToDraftHtml(Page page, string template)
		{
			// The controller receives a new section instance built from
			// DatastoreItem.ToDraftClone(), so draft rendering works on the draft data rather than
			// on this instance.
			return new StringBuilder(AnchorTag).Append(API.ViewsControllers.ToDraftHtml(ToDraftClone(), page)).ToString();
		}
		private PageSection ToDraftClone() => API.Pages.Sections.CreateInstance(DatastoreItem.ToDraftClone());
		/// <summary>Outputs the simplified form of the page section. Usually not recommended for regular use.</summary>
		public override string ToHtml(string template)
		{
			// Output's entries are replaced first, then each fixed placeholder, with Attributes
			// supplying the section's stored fields as data- attributes.
			return WebsiteStringExtensions.ReplacePlaceholders(template, Output)
				.ReplacePlaceholder("section", Section)
				.ReplacePlaceholder("attr", Attributes())
				.ReplacePlaceholder("displayname", DisplayName)
				.ReplacePlaceholder("subname", SubTitle)
				.ReplacePlaceholder("displayclass", HtmlClasses())
				.ReplacePlaceholder("displaystyle", HtmlStyles());
		}
		private string Attributes()
		{
			StringBuilder results = new StringBuilder();
			// The keys are copied with ToArray before the loop, so the loop walks a snapshot of
			// them. The key, module and section fields are left out.
			foreach (string fProp in Data.Data.Keys.ToArray())
				if (fProp != "key" && fProp != "module" && fProp != "section")
					results.Append(ToAttribute(fProp, Data.Get(fProp)));
			return results.ToString();
		}
		private string ToAttribute(string fProp, string value)
		{
			string output = Converters.ToString(value);
			StringBuilder sb = new StringBuilder();
			if (fProp != "key")
			{
				// Booleans are lowercased: the field "bordertop" holding "True" becomes `
				// data-bordertop="true"`. Every value is HTML-encoded.
				if (output == "True" || output == "False")
					output = output.ToLowerInvariant();
				sb.Append(" data-").Append(fProp).Append("=\"").Append(WebUtility.HtmlEncode(output)).Append("\"");
			}
			return sb.ToString();
		}
		/// <summary>Renders a tag for edit automation such as switch the iitem or editing spacing and styles.</summary>
		public string RightClickEdit()
		{
			StringBuilder rce = new StringBuilder();
			// Right(6) tests whether ItemSpid ends in "-label". The switch attributes need a
			// non-empty ItemSpid that does not end that way and a datastore link. For example,
			// ItemSpid "news-label" with SpidId 0 skips this group but emits the data-spid group
			// below.
			if(!ItemSpid.IsEmpty() && ItemSpid.Right(6) != "-label" && IsLinkedToDatastore)
				rce.Append("data-switch-spid=\"").Append(WebUtility.HtmlEncode(ItemSpid)).Append("\" data-section-id=\"").Append(Id).Append("\"");
			if (SpidId > 0 || (ItemSpid != "" && ItemSpid.Right(6)=="-label"))
				rce.Append(" data-spid=\"").Append(WebUtility.HtmlEncode(ItemSpid)).Append("\" data-spid-id=\"").Append(SpidId).Append("\" data-spid-label=\"").Append(WebUtility.HtmlEncode(SubTitle)).Append("\"");
			// Either override flag marks the section's container as editable for spacing and
			// styles.
			if (AllowSpacingOverride || AllowStyleOverride)
				rce.Append(" data-section-container-styles=\"").Append(Id).Append("\"");
			return rce.ToString();
		}
		public string HtmlClasses()
		{
			StringBuilder sb = new StringBuilder();
			// Background and border classes are emitted only under AllowStyleOverride. Take
			// NoBackground 1, an empty image, colour "#fff", ForegroundColor 2 and BorderTop 1:
			// the result is " section-foreground-color-light section-border-top". No background
			// class is added, because HtmlStyles carries the colour.
			if (AllowStyleOverride)
			{
				if (NoBackground == 1)
				{
					// An image takes precedence over a colour, and only when neither is set does
					// the default background class appear.
					if (!BackgroundImage.IsEmpty())
						sb.Append("section-background-image");
					else if (BackgroundColor.IsEmpty())
						sb.Append("section-bacground-default");
					if (ForegroundColor > 0)
						switch (ForegroundColor)
						{
							case 1: sb.Append(" section-foreground-color-dark"); break;
							case 2: sb.Append(" section-foreground-color-light"); break;
						}
				}
				else
					sb.Append("section-bacground-default");
				if (BorderTop == 1)
					sb.Append(" section-border-top");
				if (BorderBottom == 1)
					sb.Append(" section-border-bottom");
			}
			if (AllowSpacingOverride)
			{
				// Both spacing values map 1 to none, 2 to small and 3 to large. Anything else,
				// including 0, maps to normal, so TopSpacing 0 with BottomSpacing 3 gives "
				// top-spacing-normal bottom-spacing-large".
				switch (TopSpacing)
				{
					case 1: sb.Append(" top-spacing-none"); break;
					case 2: sb.Append(" top-spacing-small"); break;
					case 3: sb.Append(" top-spacing-large"); break;
					default: sb.Append(" top-spacing-normal"); break;
				}
				switch (BottomSpacing)
				{
					case 1: sb.Append(" bottom-spacing-none"); break;
					case 2: sb.Append(" bottom-spacing-small"); break;
					case 3: sb.Append(" bottom-spacing-large"); break;
					default: sb.Append(" bottom-spacing-normal"); break;
				}
			}
			return sb.ToString();
		}
		public string HtmlStyles()
		{
			StringBuilder sb = new StringBuilder();
			// Uses the same condition as the custom-background branch of HtmlClasses, and can emit
			// the image and the colour together.
			if (AllowStyleOverride && NoBackground == 1)
			{
				// The image path and colour are HTML-encoded, as ToAttribute encodes its values.
				if (!BackgroundImage.IsEmpty())
					sb.Append("background-image: url(" + WebUtility.HtmlEncode(BackgroundImage) + ");");
				if (!BackgroundColor.IsEmpty())
					sb.Append("background-color: " + WebUtility.HtmlEncode(BackgroundColor) + ";");
			}
			return sb.ToString();
		}
		public Dictionary<string, string> ToDictOld()
		{
			// Builds a flat string map. Booleans become their ToInteger strings, "oneToOneLink"
			// comes from IsLinkedToDatastore, and "icon" is null when there is no library section.
			// ToLayoutSection uses this map as its starting data.
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict["id"] = Id.ToString();
			dict["active"] = IsEnabled.ToInteger().ToString();
			dict["allowSpacingOverride"] = AllowSpacingOverride.ToInteger().ToString();
			dict["allowStyleOverride"] = AllowStyleOverride.ToInteger().ToString();
			dict["displayName"] = DisplayName;
			dict["icon"] = LibrarySection?.Icon;
			dict["module"] = Module;
			dict["section"] = Section;
			dict["noBackground"] = NoBackground.ToString();
			dict["oneToOneLink"] = IsLinkedToDatastore.ToInteger().ToString();
			dict["section"] = Section;
			dict["spid"] = ItemSpid;
			dict["spidid"] = SpidId.ToString();
			dict["subname"] = SubTitle;
			dict["sectionid"] = SectionId.ToString();
			return dict;
		}
		#endregion
		#region Section Meta Functions
		#region Foreign Item Getter Functions
		public DataCloner CloneData()
		{
			// Returns null unless the section is linked, SpidId is positive, and the item is found
			// in the library section's datastore.
			if (IsLinkedToDatastore && SpidId > 0 && DatastoreItems.Get(WEBSITE,LibrarySection.ItemSpid, SpidId, out DatastoreItem datastoreItem))
				return new DataCloner(API, datastoreItem);
			return null;
		}
		#endregion
		/// <summary>Converts a <see cref="PageSection"/> object to a <see cref="LayoutSection"/> object.</summary>
		public LayoutSection ToLayoutSection(Layout layout)
		{
			// The copied data drops the page section's own id and pageid. It gains listorder and
			// the target layout's id, and sectionid is replaced by the library section's id when
			// one exists.
			Dictionary<string, string> newLayoutSectionData = ToDictOld();
			newLayoutSectionData.TryRemove("id");
			newLayoutSectionData.TryRemove("pageid");
			newLayoutSectionData["listorder"] = ListOrder.ToString();
			newLayoutSectionData["layoutid"] = layout.Id.ToString();
			if (LibrarySection != null)
				newLayoutSectionData["sectionid"] = LibrarySection.Id.ToString();
			return layout.Sections.Create(newLayoutSectionData);
		}
		#endregion
		#region View Functions
		/// <summary>
		/// The stored override is trimmed and, through OrDefault, falls back to the library
		/// section's template. ItemTemplate does the same for item templates.
		/// </summary>
		public override string GetContainerTemplate() => Data.Get("containertemplate").Trim().OrDefault(LibrarySection?.ContainerTemplate);
		public override string ItemTemplate() => Data.Get("itemtemplate").Trim().OrDefault(LibrarySection?.ItemTemplate);
		public string Template(string type) => WEBSITE.RESOURCES.Text(TemplateUrl(type));
		public bool TemplateExists(string type) => WEBSITE.RESOURCES.Exists(TemplateUrl(type));
		/// <summary>
		/// Dereferences LibrarySection directly, so Template and TemplateExists require a library
		/// section.
		/// </summary>
		private string TemplateUrl(string type) => LibrarySection.GetTemplateResourcePath(Module, Section, type);
		#endregion
		#region Foreign Item Control
		public override bool LinkedItem<T>(out T item)
		{
			// A linked item that cannot be cast to T is reported as false, with item set to
			// default, and no exception is thrown.
			if (GetLinkedItem(out iOfItem iItem))
			{
				try
				{
					item = (T)iItem;
					return true;
				}
				catch
				{
					item = default(T);
					return false;
				}
			}
			item = default(T);
			return false;
		}
		private Cached<iOfItem> _LinkedOfItem { get; }
		public iOfItem LinkedOfItem => _LinkedOfItem.Value;
		private iOfItem LinkedOfItemGetter()
		{
			// Yields null when the views controller reports no linked item, which WordsToSearch
			// treats as having nothing to search.
			if (!GetLinkedItem(out iOfItem iItem))
				return null;
			return iItem;
		}
		public override string[] WordsToSearch()
		{
			if(LinkedOfItem != null)
				return LinkedOfItem.WordsToSearch();
			// With no linked item, search contributes an empty array rather than null.
			return new string[0];
		}
		public bool GetLinkedItem(out iOfItem item)
		{
			// Returns whatever the views controller reports, and item is left as that call set it.
			if (!API.ViewsControllers.LinkedItem(this, out item))
				return false;
			return true;
		}
		#endregion
		#region Item Stuff
		public PageSectionHtml Html => new PageSectionHtml(this);
		public bool GetLinkedDatastoreItem(out DatastoreItem datastoreItem)
		{
			if(LibrarySection == null)
			{
				datastoreItem = null;
				return false;
			}
			// Both a non-empty ItemSpid on the library section and a SpidId of at least 1 are
			// needed before any datastore lookup happens.
			if (LibrarySection.ItemSpid.IsEmpty() || SpidId < 1)
			{
				datastoreItem = null;
				return false;
			}
			return DatastoreItems.Get(API.WEBSITE, LibrarySection.ItemSpid, SpidId, out datastoreItem);
		}
		public override bool GetAttachedItemId(out int id)
		{
			// Applies only when the library section uses the page's item id and the page's data
			// can be loaded. The page's spidid is preferred, with this section's own spidid as the
			// OrDefault fallback. The method then returns true whatever id results.
			if (LibrarySection != null && LibrarySection.UsesPageSpidId && PageData != null)
			{
				id = PageData.Data.Get<int>("spidid").OrDefault(() => Data.Get<int>("spidid"));
				return true;
			}
			id = 0;
			return false;
		}
		public bool IsOneToOneLinked
		{
			get
			{
				// The library section's setting overrides the stored onetoonelink value, which is
				// consulted only when there is no library section.
				if (LibrarySection != null)
					return LibrarySection.IsOneToOneLinked;
				return Data.Get<bool>("onetoonelink");
			}
		}
		public bool IsLinkedToDatastore
		{
			get => IsLinkedToDatastoreGetter();
			// The setter writes onetoonelink, but when a library section exists the getter returns
			// the library's setting, so the written value has no effect on it.
			set => DatastoreItem.Update("onetoonelink", value.ToInteger());
		}
		private bool IsLinkedToDatastoreGetter()
		{
			if (LibrarySection != null)
				return LibrarySection.IsLinkedToDatastore;
			return IsOneToOneLinked;
		}
		private DatastoreItem PageData => PageDataGetter();
		/// <summary>
		/// The page is looked up on every access, and the result is null when the page or its
		/// datastore item is absent.
		/// </summary>
		private DatastoreItem PageDataGetter() => WEBSITE.PagesAPI().Pages.Get(PageId)?.DatastoreItem;
		#endregion
		#region Module Controller Functions
		public override bool IsInstalled()
		{
			// Counts the section as installed when the views controller for its Module and Section
			// pair can be found.
			return WEBSITE.ViewsControllers().Get(Module, Section, out _);
		}
		public override bool GetAttachedItemSpid(out string spid)
		{
			if (LibrarySection == null)
			{
				spid = null;
				return false;
			}
			// Mirrors GetAttachedItemId: the spid comes from the page's data only when the library
			// section uses the page's item id.
			if (LibrarySection.UsesPageSpidId && PageData != null)
			{
				spid = PageData.Data.Get("spid");
				return true;
			}
			spid = null;
			return false;
		}
		#endregion
		#region Editor
		public override void AddTo(Editor editor)
		{
			// When the section has its own attached item, that item's editor tabs are added first.
			// The asynchronous ToEditor call is waited on synchronously.
			if (!ItemSpid.IsEmpty() && SpidId > 0 && DatastoreItems.Get(WEBSITE, ItemSpid, SpidId, out DatastoreItem datastoreItem))
			{
				DatastoreItemEditor dataEditor = datastoreItem.ToEditor(editor.WebsiteRequest).GetAwaiter().GetResult();
				foreach (EditorTab tab in dataEditor.Tabs.All)
					editor.Tabs.All.Add(tab);
			}
			// GetOrCreate adds these fields to an existing tab of the same name rather than
			// creating a duplicate tab.
			EditorTab settingsTab = editor.Tabs.GetOrCreate("Styles & Settings");
			settingsTab.AddFields(Spid, Id, new DatastoreField.Model[]{
				new DatastoreField.Model { Name="active",Label="Status",FieldType= DatastoreField.Types.toggle,Options="Enabled,Disabled"},
				new DatastoreField.Model { Name = "displayname", Label="Name Override",FieldType=DatastoreField.Types.text},
				new DatastoreField.Model { Name="containertemplate",Label="Container Template Override",FieldType= DatastoreField.Types.textarea},
				new DatastoreField.Model { Name="itemtemplate",Label="Item Template Override",FieldType= DatastoreField.Types.textarea}
			});
			EditorTab animationTab = editor.Tabs.GetOrCreate("Animation");
			animationTab.AddFields(Spid, Id, new DatastoreField.Model[]{
				new DatastoreField.Model { Name="animation",Label="Animation Effect",FieldType=DatastoreField.Types.animation},
				new DatastoreField.Model { Name="animationspeed",Label="Animation Speed",FieldType=DatastoreField.Types.number_selector},
				new DatastoreField.Model { Name="parallaxratio",Label="Parallax Ratio",FieldType=DatastoreField.Types.number_selector},
				new DatastoreField.Model { Name="parallaxoffset",Label="Parallax Offset",FieldType=DatastoreField.Types.number_selector}
			});
			EditorTab advancedTab = editor.Tabs.GetOrCreate("Advanced");
			// The pageid, spid, spidid and onetoonelink fields are shown disabled, so the editor
			// displays them without offering them for editing.
			advancedTab.AddFields(Spid, Id, new DatastoreField.Model[] {
				new DatastoreField.Model { Name="module",Label="Module",FieldType=DatastoreField.Types.text},
				new DatastoreField.Model { Name="section",Label="Section",FieldType=DatastoreField.Types.text},
				new DatastoreField.Model { Name="sectionid",Label="Section Id",FieldType=DatastoreField.Types.number_selector},
				new DatastoreField.Model { Name="pageid",Label="Page Id",FieldType=DatastoreField.Types.number_selector, IsDisabled=true},
				new DatastoreField.Model { Name="subname",Label="Subname",FieldType=DatastoreField.Types.text},
				new DatastoreField.Model { Name="icon",Label="Icon",FieldType=DatastoreField.Types.image},
				new DatastoreField.Model { Name="uselocalname",Label="Use Local Name",FieldType=DatastoreField.Types.toggle,Options="Yes,No"},
				new DatastoreField.Model { Name="spid",Label="Attached Item Datastore",FieldType=DatastoreField.Types.text, IsDisabled=true},
				new DatastoreField.Model { Name="spidid",Label="Attached Item Id",FieldType=DatastoreField.Types.number_selector, IsDisabled=true},
				new DatastoreField.Model { Name="onetoonelink",Label="Use Attached Item",FieldType=DatastoreField.Types.toggle,Options="Yes,No",IsDisabled=true}
			});
		}
		#endregion

		/// <summary>
		/// The JSON names match the keys that ToDictOld writes for the same settings.
		/// </summary>
		public class LegacySerializable : PageSection.Serializable
		{
			public LegacySerializable(LegacyPageSection pageSection) : base(pageSection)
			{
				AllowSpacingOverride = pageSection.AllowSpacingOverride.ToInteger();
				AllowStyleOverride = pageSection.AllowStyleOverride.ToInteger();
				NoBackground = pageSection.NoBackground;
				// oneToOneLink is serialized as 0 regardless of the section's actual link state.
				IsLinkedToDatastore = 0;
				Spid = pageSection.ItemSpid;
				SpidId = pageSection.SpidId;
			}
			[JsonProperty("allowSpacingOverride")]
			public int AllowSpacingOverride { get; set; }
			[JsonProperty("allowStyleOverride")]
			public int AllowStyleOverride { get; set; }
			[JsonProperty("noBackground")]
			public int NoBackground { get; set; }
			[JsonProperty("spid")]
			public string Spid { get; set; }
			[JsonProperty("spidid")]
			public int SpidId { get; set; }
			[JsonProperty("oneToOneLink")]
			public int IsLinkedToDatastore { get; set; }
		}
	}
}

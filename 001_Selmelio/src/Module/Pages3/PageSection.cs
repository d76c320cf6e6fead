/*
 * Represents a page section stored as a datastore item, reading fields through Data and writing
 * them through DatastoreItem.Update. Rendering starts at the internal ToHtml or ToDraftHtml: the
 * subclass supplies a container template, javascript and css attributes are added, and the result
 * goes to the virtual overloads. The library section is looked up lazily through a cache set up in
 * the constructor. ItemSpid and SpidId fall back to detection and store what they detect.
 * Serializable flattens the section for JSON output, and Model carries the fields used to create
 * one.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Selmelio.Module.Pages3
{
	public abstract class PageSection : OfItem
	{
		public const string Spid = "pages-section";
		public const string TypeKey = "typename";
		public abstract void AddTo(Editor editor);
		public abstract string GetContainerTemplate();
		public string TypeName => Data.Get(TypeKey);
		public override string Name => DisplayName;
		/// <summary>
		/// When there is no library section and no override, IconResourcePath is null, so the query
		/// ends in an empty "url=".
		/// </summary>
		public virtual string Icon() => $"/remote/?action=resource-image&url={IconResourcePath()}";
		/// <summary>
		/// By default there is no linked item, so ExportLinkedItem returns false unless a subclass
		/// overrides this.
		/// </summary>
		public virtual bool LinkedItem<T>(out T item) where T : iOfItem
		{
			item = default;
			return false;
		}
		public virtual string GetSubTitle() => Data.Get("subname");
		public virtual void SetDisplayName(string newName) => DisplayName = newName;
		public virtual string ItemTemplate() => string.Empty;
		public virtual string ToHtml(Page page, string containerTemplate) => ToHtml(containerTemplate);
		/// <summary>
		/// The internal entry points add resource attributes to the subclass template first, so any
		/// override of the virtual overload receives the decorated template.
		/// </summary>
		internal string ToHtml(Page page) => ToHtml(page, _GetContainerTemplate());
		string _GetContainerTemplate() => AddResourceAttributesTo(GetContainerTemplate());
		/// <summary>
		/// Draft rendering is the same as normal rendering unless a subclass overrides it.
		/// </summary>
		public virtual string ToDraftHtml(Page page, string containerTemplate) => ToHtml(page, containerTemplate);
		internal string ToDraftHtml(Page page) => ToDraftHtml(page, _GetContainerTemplate());
		public virtual string GetDisplayNameOverride() => string.Empty;
		public virtual string IconResourcePath() => LibrarySection?.Icon;
		public virtual bool GetAttachedItemId(out int id)
		{
			id = 0;
			return false;
		}
		public virtual bool GetAttachedItemSpid(out string spid)
		{
			spid = null;
			return false;
		}
		public override string[] WordsToSearch() => new string[0];
		public virtual bool IsInstalled() => true;
		public string Module
		{
			get => Data.Get("module");
		}
		public string Section
		{
			get => Data.Get("section");
			set => DatastoreItem.Update("section", value);
		}
		public string AnchorTag => $"<a name=\"a{Id}\"></a>";
		public int PageId
		{
			get => Data.Get<int>("pageid");
			set => DatastoreItem.Update("pageid", value);
		}
		/// <summary>
		/// Holds the library section found by SectionId, Module and Section; the constructor builds
		/// it and the LibrarySection setter invalidates it.
		/// </summary>
		readonly Cached<LibrarySection> _LibrarySection;
		public LibrarySection LibrarySection
		{
			get => _LibrarySection.Value;
			internal set
			{
				// A null assignment is ignored, so nothing can clear the stored library link
				// through this setter.
				if (value == null)
				{
					return;
				}
				// The three fields go in one update, and the cache is invalidated afterwards so
				// the next read runs Find with the new sectionid and section. "module" is not
				// written, so the lookup keeps using the stored module.
				DatastoreItem.Update(new Dictionary<string, string>
				{
					{ "sectionid", value.Id.ToString() },
					{ "section", value.Section },
					{ TypeKey, value.TypeName },
				});
				_LibrarySection.Invalidate();
			}
		}
		public virtual string[] GetJavascriptResourcePaths() => new string[0];
		public static string GetJavascriptsAttribute(string[] javascriptResources)
		{
			return javascriptResources.ToJavascriptsAttribute();
		}
		public static string AddJavascriptsAttributeTo(string template, string[] javascriptResources)
		{
			return template.AddJavascriptsAttribute(javascriptResources);
		}
		public string AddResourceAttributesTo(string template)
		{
			// Javascript attributes are added before css attributes.
			template = AddJavascriptsAttributeTo(template);
			template = AddCssAttributeTo(template);
			return template;
		}
		public string AddJavascriptsAttributeTo(string template) => AddJavascriptsAttributeTo(template, GetJavascriptResourcePaths());
		public virtual string[] GetCssResourcePaths() => new string[0];
		public static string GetCssAttribute(string[] cssResources)
		{
			return cssResources.ToCssAttribute();
		}
		public static string AddCssAttributeTo(string template, string[] cssResources)
		{
			// With no css paths, AddAttributes is skipped and the template comes back unchanged.
			if (cssResources.Length == 0)
			{
				return template;
			}
			return template.AddAttributes(GetCssAttribute(cssResources));
		}
		public string AddCssAttributeTo(string template) => AddCssAttributeTo(template, GetCssResourcePaths());
		public virtual Serializable ToSerializable() => new Serializable(this);
		public int SectionId
		{
			get => Data.Get<int>("sectionid");
			set => DatastoreItem.Update("sectionid", value);
		}
		public bool ExportLinkedItem(out ExportedItem result)
		{
			if (LinkedItem<iOfItem>(out iOfItem linkedItem))
			{
				result = linkedItem.Export();
				return true;
			}
			result = null;
			return false;
		}
		public string DisplayName
		{
			// A non-empty override wins; the base override is empty, so by default the stored
			// "displayname" is used.
			get => GetDisplayNameOverride().OrDefault(() => Data.Get("displayname"));
			set => DatastoreItem.Update("displayname", value);
		}
		public string SubTitle => GetSubTitle();
		public virtual void OnCreate()
		{
			// For subclasses to override...
		}
		/// <summary>
		/// Nothing is written when item is null or already linked with the same spid and id.
		/// Nothing is written when the library section requires a different spid: if ItemSpid is A
		/// and the item's datastore spid is B, the link stays as it was.
		/// </summary>
		public void SetDatastoreItem(DatastoreItem item)
		{
			if (item == null)
			{
				return;
			}
			if (Data.Get("spid") == item.Datastore.Spid && Data.Get<int>("spidid") == item.Id)
			{
				return;
			}
			if (LibrarySection != null && !LibrarySection.ItemSpid.IsEmpty() && item.Datastore.Spid != LibrarySection.ItemSpid)
			{
				return;
			}
			DatastoreItem.Update(new Dictionary<string, string>
			{
				{ "spid", item.Datastore.Spid },
				{ "spidid", item.Id.ToString() },
			});
		}
		public string ItemSpid
		{
			// An empty stored spid triggers detection, and a detected value is saved so later
			// reads find it stored.
			get => Data.Get("spid").OrDefault(SpidGetter);
			set => DatastoreItem.Update("spid", value);
		}
		string SpidGetter()
		{
			if (!DetectItemSpid(out string spid))
			{
				return string.Empty;
			}
			DatastoreItem.Update("spid", spid);
			return spid;
		}
		bool DetectItemSpid(out string spid)
		{
			// The library section's ItemSpid takes precedence over a spid the subclass reports as
			// attached.
			if (LibrarySection != null && !LibrarySection.ItemSpid.IsEmpty())
			{
				spid = LibrarySection.ItemSpid;
				return true;
			}
			if (GetAttachedItemSpid(out spid))
			{
				return true;
			}
			spid = string.Empty;
			return false;
		}
		public int SpidId
		{
			// A stored zero falls back to the attached item id. When GetAttachedItemId returns
			// false, 0 is returned and nothing is stored, so detection runs again on each read.
			get => Data.Get<int>("spidid").OrDefault(SpidIdGetter);
			set => DatastoreItem.Update("spidid", value);
		}
		int SpidIdGetter()
		{
			if (!GetAttachedItemId(out int spidId))
			{
				return 0;
			}
			DatastoreItem.Update("spidid", spidId);
			return spidId;
		}
		bool GetPage(out Page page) => WEBSITE.PagesAPI().Pages.Get(PageId, out page);
		/// <summary>
		/// Calls Invalidate on the page this section belongs to; a PageId with no matching page is
		/// ignored.
		/// </summary>
		internal void OnUpdate(DatastoreItemUpdateRequest req)
		{
			if (GetPage(out Page page))
			{
				page.Invalidate();
			}
		}
		public class Serializable : iSerializable
		{
			public Serializable(PageSection pageSection)
			{
				Id = pageSection.Id;
				// The boolean enabled state is sent as an integer under "active".
				IsEnabled = pageSection.IsEnabled.ToInteger();
				DisplayName = pageSection.DisplayName;
				Icon = pageSection.Icon();
				Module = pageSection.Module;
				Section = pageSection.Section;
				SubTitle = pageSection.SubTitle;
				SectionId = pageSection.SectionId;
				IsInstalled = pageSection.IsInstalled();
				// ToggleField is only set when CreateOrUpdate for the "active" toggle field
				// returns true; otherwise it stays null.
				if (pageSection.DatastoreItem.Fields().CreateOrUpdate(new ToggleField("active", "State"), out DatastoreItemField field, out _))
				{
					ToggleField = field.ToSerializable();
				}
				// ContainerName is null when no library section is found.
				ContainerName = pageSection.LibrarySection?.DisplayName;
			}
			[JsonProperty("id")]
			public int Id { get; set; }
			[JsonProperty("active")]
			public int IsEnabled { get; set; }
			[JsonProperty("displayName")]
			public string DisplayName { get; set; }
			[JsonProperty("icon")]
			public string Icon { get; set; }
			[JsonProperty("module")]
			public string Module { get; set; }
			[JsonProperty("section")]
			public string Section { get; set; }
			[JsonProperty("sectionid")]
			public int SectionId { get; set; }
			[JsonProperty("subname")]
			public string SubTitle { get; set; }
			[JsonProperty("isInstalled")]
			public bool IsInstalled { get; set; }
			[JsonProperty("toggleField")]
			public Field ToggleField { get; set; }
			[JsonProperty("containerName")]
			public string ContainerName { get; set; }
		}
		public class Model : OfItemData<PageSection>
		{
			/// <summary>
			/// A linked item replaces the Spid and DisplayName taken from the library section and
			/// adds its id; a null item keeps the library defaults.
			/// </summary>
			public Model(Page page, LibrarySection librarySection, OfItem linkedItem)
				: this(page, librarySection)
			{
				if (linkedItem == null)
				{
					return;
				}
				SpidId = linkedItem.Id;
				Spid = linkedItem.DatastoreItem.Datastore.Spid;
				DisplayName = linkedItem.Name;
			}
			public Model(Page page, LibrarySection librarySection, DatastoreItem linkedItem)
				: this(page, librarySection)
			{
				if (linkedItem == null)
				{
					return;
				}
				SpidId = linkedItem.Id;
				Spid = linkedItem.Datastore.Spid;
				DisplayName = linkedItem.Name;
			}
			/// <summary>
			/// Both page and librarySection are dereferenced, so neither may be null. Name,
			/// IsEnabled, ListOrder, the animation and parallax fields, and the templates are left
			/// unset here.
			/// </summary>
			public Model(Page page, LibrarySection librarySection)
			{
				TypeName = librarySection.TypeName;
				PageId = page.Id;
				LibrarySectionId = librarySection.Id;
				Module = librarySection.Module;
				Section = librarySection.Section;
				Spid = librarySection.ItemSpid;
				DisplayName = librarySection.DisplayName;
			}
			[JsonProperty("typename")]
			public string TypeName { get; set; }
			[JsonProperty("pageid")]
			public int? PageId { get; set; }
			[JsonProperty("sectionid")]
			public int LibrarySectionId { get; set; }
			[JsonProperty("name")]
			public string Name { get; set; }
			[JsonProperty("active")]
			public bool? IsEnabled { get; set; }
			[JsonProperty("module")]
			public string Module { get; set; }
			[JsonProperty("section")]
			public string Section { get; set; }
			[JsonProperty("spid")]
			public string Spid { get; set; }
			[JsonProperty("spidid")]
			public int? SpidId { get; set; }
			[JsonProperty("listorder")]
			public int? ListOrder { get; set; }
			[JsonProperty("displayname")]
			public string DisplayName { get; set; }
			[JsonProperty("subname")]
			public string SubTitle { get; set; }
			[JsonProperty("animation")]
			public string Animation { get; set; }
			[JsonProperty("animationspeed")]
			public int? AnimationSpeed { get; set; }
			[JsonProperty("parallaxratio")]
			public double? ParallaxRatio { get; set; }
			[JsonProperty("parallaxoffset")]
			public int? ParallaxOffset { get; set; }
			[JsonProperty("containertemplate")]
			public string ContainerTemplate { get; set; }
			[JsonProperty("itemtemplate")]
			public string ItemTemplate { get; set; }
		}
		public PageSection(DatastoreItem item) : base(item)
		{
			// The lambda reads SectionId, Module and Section when the cache is evaluated, not at
			// construction, so it picks up values updated in between.
			_LibrarySection = new Cached<LibrarySection>(() => WEBSITE.PagesAPI().LibrarySections.Find(SectionId, Module, Section));
		}
	}
}

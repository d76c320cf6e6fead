/*
 * Stores which library section, by module and section name, belongs to a page template, with its
 * linked item kept as exported JSON. AddTo rebuilds it on a page: it finds the library section,
 * creates a page section with the stored order and enabled flag, then imports the exported data
 * into that section's linked item. The nested Model works the other way, capturing an existing
 * page section and its exported linked item so they can be stored as JSON.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3
{
	public class TemplateSection : Item
	{
		#region Datastore item

		public const string Spid = "pages-templates-sections";

		public TemplateSection(API api, Selmelio.Sitepages.CMS.DatastoreItem item) : base(api, item) { }
		public int TemplateId => Data.Get<int>("templateid");
		public int PageSectionId => Data.Get<int>("pagesectionid");
		public string? Module => Data.Get("module");
		public string? Section => Data.Get("section");

		public string? LinkedItemData => Data.Get("linkeditemdata");

		public string? LinkedItemSpid => Data.Get("spid");

		/// <summary>
		/// Returns true only when the stored JSON is non-empty and deserializes to a non-null item.
		/// A deserialization exception is recorded and returned through errorMessage instead of
		/// being thrown.
		/// </summary>
		private bool GetLinkedItemData(out Selmelio.Sitepages.CMS.ExportedItem? item, out string? errorMessage)
		{
			if (LinkedItemData.IsEmpty())
			{
				errorMessage = "LinkedItemData is empty.";
				item = null;
				return false;
			}

			try
			{
				item = JsonConvert.DeserializeObject<Selmelio.Sitepages.CMS.ExportedItem>(LinkedItemData)!;
				errorMessage = null;
			}
			catch (Exception ex)
			{
				WEBSITE.Exceptions.Add(ex, null);
				errorMessage = $"Error deserializing linkeditemdata to ExportedItem. data={LinkedItemData},ex={ex.ToString()}";
				item = null;
			}
			return item != null;
		}

		#endregion


		#region Methods

		public void AddTo(Page page)
		{
			// If the library section is not found, nothing is created and nothing is logged.
			if (this.API.LibrarySections.Get(this.Module!, this.Section!, out var librarySection))
			{

				var data = new Selmelio.Module.Pages3.PageSection.Model(page, librarySection)
				{
					ListOrder = this.ListOrder,
					IsEnabled = this.IsEnabled
				};

				var pageSection = page.PageSections.Create(data);
				// The page section already exists at this point, so if this step or the next one
				// fails, the page keeps the section without imported linked data.
				if (!GetLinkedItemData(out var eitem, out var errorMessage))
				{
					// Cannot fetch data. Should never be the case but if it is, I need to log it.
					Logger.Important($"Error GetLinkedItemData(): {errorMessage}");
					return;
				}

				if (!pageSection.LinkedItem<iOfItem>(out var linkedItem))
				{
					Logger.Important($"Error getting LinkedItem from newly created pagesection.");
					return;
				}

				linkedItem.Import(eitem);
			}
		}

		#endregion


		#region LinkedItem

		/// <summary>
		/// The Model class for defining new template sections via json.  This is then converted to a JSON object and inserted as an ExportedItem
		/// </summary>
		public class Model : OfItemData<TemplateSection>
		{
			public Model() { }

			public Model(Template template, PageSection pageSection)
			{
				TemplateId = template.Id;
				PageSectionId = pageSection.Id;
				IsEnabled = pageSection.IsEnabled;
				Name = pageSection.Name;
				Module = pageSection.Module;
				Section = pageSection.Section;
				ListOrder = pageSection.ListOrder;

				// If the export fails, LinkedItem stays null, so LinkedItemData returns null.
				if (pageSection.ExportLinkedItem(out var exportedItem))
				{
					LinkedItem = exportedItem;
				}
			}

			[JsonProperty("templateid")]
			public int TemplateId { get; }

			[JsonProperty("pagesectionid")]
			public int PageSectionId { get; }

			[JsonProperty("active")]
			public bool? IsEnabled { get; set; }

			[JsonProperty("name")]
			public string? Name { get; set; }

			[JsonProperty("module")]
			public string? Module { get; set; }

			[JsonProperty("section")]
			public string? Section { get; set; }

			[JsonProperty("listorder")]
			public int? ListOrder { get; set; }

			[JsonProperty("linkeditemdata")]
			public string? LinkedItemData
			{
				get
				{
					// Serialized on every read, so the JSON always matches the current LinkedItem,
					// which is itself excluded from JSON.
					if (LinkedItem != null)
					{
						return JsonConvert.SerializeObject(LinkedItem, Formatting.Indented);
					}
					return null;
				}
			}

			[JsonIgnore]
			public ExportedItem? LinkedItem { get; set; }
		}

		#endregion
	}
}

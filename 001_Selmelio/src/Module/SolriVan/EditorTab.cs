/*
 * An editor tab holds display settings and a list of EditorTabField entries. Each entry wraps a
 * serializable Field tied to a datastore spid, an item id and a field name. The constructor looks
 * up its datastore and item through the editor's website. The AddField overloads resolve fields
 * through the FieldGetter overloads, which find the target item in this datastore or another one
 * and then get, create or update the item's field. AddFields() fills the tab from the datastore's
 * comma-separated list for this tab's index and then renumbers it with Sort. ToSerializable emits
 * fields ordered by ListOrder, and EditorTabField both compares and orders by ListOrder alone.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan;

public class EditorTab
{
	public Editor Editor { get; }
	public iWebsite WEBSITE => Editor.WEBSITE;

	public Datastore Datastore { get; }
	public DatastoreItem Item { get; }
	public string Spid => Datastore.Spid;

	/// <summary>
	/// Tabs created without an index get 999.
	/// </summary>
	public EditorTab(Editor editor, string spid, int id) : this(editor, spid, id, 999) { }

	public int NumberOfColumns { get; set; } = 2;
	public string Name { get; set; } = string.Empty;
	public string Class { get; set; } = string.Empty;
	public string DomId { get; set; } = string.Empty;
	public string Html { get; set; } = string.Empty;
	public string HtmlBefore { get; set; } = string.Empty;
	public string HtmlAfter { get; set; } = string.Empty;
	public int Index { get; set; } = 999;
	public bool IsEnabled { get; set; } = true;
	public List<EditorTabField> Fields { get; } = new();

	/// <summary>
	/// -9 marks that ItemId has not yet been read from Item.
	/// </summary>
	private int _ItemId = -9;
	public EditorTab(Editor editor, string spid, int id, int index)
	{
		Editor = editor;
		// The lookup can still yield null despite the operator, which the next check handles. Item
		// stays null when the datastore is missing or the id is not found.
		Datastore = WEBSITE.Datastores.Get(spid)!;
		if (Datastore != null)
		{
			if (Datastore.Items.Get(id, out DatastoreItem item))
			{
				Item = item;
			}
		}
		Index = index;
	}

	public Serializable ToSerializable()
	{
		return new()
		{
			Name = Name,
			Class = Class,
			DomId = DomId,
			Html = Html,
			HtmlBefore = HtmlBefore,
			HtmlAfter = HtmlAfter,
			Spid = Spid,
			Id = Id,
			Index = Index,
			Active = IsEnabled.ToInteger(),
			Type = Type,
			Fields = Fields.OrderBy(f => f.ListOrder)
				.Select(f => f.ToSerializable()).ToArray(),
			ContainerLibrary = ContainerLibrary,
			PageContainers = PageContainers,
			NumberOfColumns = NumberOfColumns,
		};
	}

	public Selmelio.Module.Pages3.LibrarySections.PageLayoutEditorDetails? ContainerLibrary { get; set; }
	public Selmelio.Module.Pages3.PageSection.Serializable[]? PageContainers { get; set; }
	public Types Type { get; set; }

	/// <summary>
	/// Returns null for a null field or for a duplicate. A duplicate has the same spid and item id
	/// and a name that matches via IsSameAs. Otherwise the field is appended with ListOrder equal
	/// to the current count, so a tab holding 3 fields gives the new one 3.
	/// </summary>
	public EditorTabField? AddField(DatastoreItemField? field)
	{
		if (field == null)
		{
			return null;
		}

		if (Fields.Any(f => f.Spid == field.Item.Spid && f.ItemId == field.Item.Id && f.FieldName.IsSameAs(field.Name)))
			return null;

		var item = new EditorTabField(field, Fields.Count);
		Fields.Add(item);
		return item;
	}

	/// <summary>
	/// Failures are dropped silently; the error message is discarded.
	/// </summary>
	public void AddField(string spid, int id, string field)
	{
		if (FieldGetter(spid, id, field, out DatastoreItemField itemField, out string? errorMessage))
		{
			AddField(itemField);
		}
	}

	public void AddField(string spid, int id, DatastoreField.Model field) => AddField(spid, id, field, out _, out _);

	/// <summary>
	/// Targets the editor's item (Editor.Spid and Editor.Id), not necessarily this tab's item.
	/// </summary>
	public void AddField(DatastoreField.Model field)
	{
		AddField(Editor.Spid, Editor.Id, field);
	}

	/// <summary>
	/// On failure, the FieldGetter error text is replaced with a warning naming the field type,
	/// name, label, spid and id. On success it returns true even when AddField skipped a duplicate,
	/// and the model's OnEditor callback then runs with the editor.
	/// </summary>
	public bool AddField(string spid, int id, DatastoreField.Model field, out DatastoreItemField? datastoreItemField, out string? errorMessage)
	{
		if (!FieldGetter(spid, id, field, out datastoreItemField, out errorMessage))
		{
			errorMessage = $"WARNING: Could not get field: type={field.Type}, name={field.Name}, label={field.Label}, spid={spid}, id={id}";
			return false;
		}

		AddField(datastoreItemField);
		field.OnEditor?.Invoke(Editor);

		return true;
	}

	public bool AddField(string field, out DatastoreItemField? itemField, out string? errorMessage)
	{
		if (!FieldGetter(field, out itemField, out errorMessage))
		{
			return false;
		}

		AddField(itemField);
		return true;
	}

	public void AddField(string field)
	{
		AddField(field, out _, out _);
	}

	/// <summary>
	/// Resolves by name on this tab's own item only, and fails with "Item is null" when the
	/// constructor found no item.
	/// </summary>
	private bool FieldGetter(string field, out DatastoreItemField? datastoreItemField, out string? errorMessage)
	{
		if (Item == null)
		{
			errorMessage = "Item is null";
			datastoreItemField = null;
			return false;
		}

		return Item.Fields().GetOrCreate(field, out datastoreItemField, out errorMessage);
	}

	/// <summary>
	/// Inside this tab's datastore, the tab's item is used when the ids match, and otherwise the
	/// item is looked up by id. A missing item there returns false. Other datastores are found
	/// through the website.
	/// </summary>
	private bool FieldGetter(string spid, int id, DatastoreField.Model field, out DatastoreItemField? datastoreItemField, out string? errorMessage)
	{
		if (spid == Datastore.Spid)
		{
			if (id == Item.Id)
				return Item.Fields().CreateOrUpdate(field, out datastoreItemField, out errorMessage);
			else
			{
				if (Datastore.Items.Get(id, out DatastoreItem item))
				{
					return item.Fields().CreateOrUpdate(field, out datastoreItemField, out errorMessage);
				}
				else
				{
					errorMessage = $"WARNING: Could not find DatastoreItem spid={spid}, id={id}";
					datastoreItemField = null;
					return false;
				}
			}
		}

		if (!WEBSITE.Datastores.Get(spid, out Datastore datastore))
		{
			errorMessage = "could not find datastore";
			datastoreItemField = null;
			return false;
		}
		if (!datastore.Items.Get(id, out DatastoreItem item2))
		{
			errorMessage = $"WARNING: Could not find DatastoreItem in datastore spid={spid}, id={id}";
			datastoreItemField = null;
			return false;
		}
		return item2.Fields().CreateOrUpdate(field, out datastoreItemField, out errorMessage);
	}

	/// <summary>
	/// Unlike the model overload, a missing item in this tab's datastore does not fail here. It
	/// falls through to the website-wide lookup of the same spid and id.
	/// </summary>
	private bool FieldGetter(string spid, int id, string field, out DatastoreItemField? datastoreItemField, out string? errorMessage)
	{
		if (spid == Datastore.Spid)
		{
			if (id == Item.Id)
				return Item.Fields().GetOrCreate(field, out datastoreItemField, out errorMessage);
			else
			{
				if (Datastore.Items.Get(id, out DatastoreItem item))
				{
					return item.Fields().GetOrCreate(field, out datastoreItemField, out errorMessage);
				}
			}
		}

		if (!WEBSITE.Datastores.Get(spid, out Datastore datastore))
		{
			errorMessage = "datastore " + spid + " not found";
			datastoreItemField = null;
			return false;
		}
		if (!datastore.Items.Get(id, out DatastoreItem item2))
		{
			errorMessage = "datastoreitem not found";
			datastoreItemField = null;
			return false;
		}
		return item2.Fields().GetOrCreate(field, out datastoreItemField, out errorMessage);
	}

	/// <summary>
	/// Index 1 or lower reads "editfields"; index 3 reads "editfields3". The value is split on
	/// commas without trimming.
	/// </summary>
	private string[] FieldsListGetter()
	{
		string fname = "editfields";
		if (Index > 1)
			fname += Index.ToString();

		return Datastore.Data.Get(fname).Split(',');
	}

	public void AddFields()
	{
		// Only tab 1 or a named tab is filled; other tabs keep their IsEnabled value and get no
		// fields, but are still sorted.
		if (!Name.IsEmpty() || Index == 1)
		{
			IsEnabled = true;
			foreach (string field in FieldsListGetter())
			{
				// Skips empty entries such as those from a trailing comma.
				if (!field.IsEmpty())
				{
					if (FieldGetter(field, out DatastoreItemField datastoreItemField, out string? errorMessage))
					{
						AddField(datastoreItemField);
					}
				}
			}
		}
		Sort();
	}

	public EditorTab AddFields(string[] fields)
	{
		foreach (string field in fields)
		{
			AddField(field);
		}
		return this;
	}

	public EditorTab AddFields(string fields)
	{
		AddFields(fields.Split(','));
		return this;
	}

	public EditorTab AddFields(string spid, int id, string fields)
	{
		foreach (string field in fields.Split(','))
		{
			AddField(spid, id, field);
		}
		return this;
	}

	public EditorTab AddFields(string spid, int id, params DatastoreField.Model[] fields)
	{
		foreach (DatastoreField.Model field in fields)
		{
			AddField(spid, id, field, out _, out _);
		}
		return this;
	}

	public EditorTab AddFields(IEnumerable<Field> fields)
	{
		foreach (Field field in fields)
		{
			AddField(field);
		}
		return this;
	}

	/// <summary>
	/// Unlike the DatastoreItemField overload, this one adds the field with no duplicate check.
	/// </summary>
	public void AddField(Field field)
	{
		var item = new EditorTabField(field, Fields.Count);
		Fields.Add(item);
	}

	/// <summary>
	/// Orders by ListOrder through CompareTo and then renumbers in steps of two: three fields end
	/// up at 0, 2 and 4.
	/// </summary>
	private void Sort()
	{
		Fields.Sort();

		var order = 0;
		foreach (var field in Fields)
		{
			field.ListOrder = order;
			order += 2;
		}
	}

	/// <summary>
	/// The first read caches Item.Id. With no item, it returns 0 without caching, so a later read
	/// tries again.
	/// </summary>
	public int ItemId
	{
		get
		{
			if (_ItemId == -9)
			{
				if (Item == null)
				{
					return 0;
				}

				_ItemId = Item.Id;
			}

			return _ItemId;
		}
		private set => _ItemId = value;
	}

	public int Id => ItemId;

	/// <summary>
	/// Only the argument is lowercased and compared with == to FieldName, so a stored name
	/// containing capitals never matches. Only fields of this tab's spid and item are considered,
	/// and the first match wins.
	/// </summary>
	public EditorTabField? Find(string fieldName)
	{
		fieldName = fieldName.ToLowerInvariant();

		EditorTabField? output = null;
		foreach (EditorTabField datastoreItemField in Fields.ToArray())
		{
			if (datastoreItemField.Spid == Spid && ItemId == datastoreItemField.ItemId && datastoreItemField.FieldName == fieldName)
			{
				output = datastoreItemField;
				break;
			}
		}
		return output;
	}

	/// <summary>
	/// Both sides are lowercased, and every field with that name is removed whatever its spid or
	/// item.
	/// </summary>
	public void RemoveField(string fieldName)
	{
		fieldName = fieldName.ToLowerInvariant();

		foreach (EditorTabField datastoreItemField in Fields.ToArray())
		{
			if (datastoreItemField.FieldName.ToLowerInvariant() == fieldName)
			{
				Fields.Remove(datastoreItemField);
			}
		}
	}

	public void RemoveFields()
	{
		Fields.Clear();
	}

	/// <summary>
	/// Wraps a ManagementField for the view and appends it with no duplicate check.
	/// </summary>
	public void AddManagementField(string viewName)
	{
		AddField(new ManagementField(viewName));
	}

	/// <summary>
	/// Does nothing when the tab has no datastore. Otherwise it creates or updates the field
	/// definition on the datastore first, so the name-based AddField can then find or create it on
	/// the item.
	/// </summary>
	public void AddManagementField(string fieldName, string viewName)
	{
		if (Datastore == null)
		{
			return;
		}

		Datastore.Fields().CreateOrUpdateManagementField(fieldName, viewName);
		AddField(fieldName);
	}

	public enum Types
	{
		Fields,
		Applet
	}

	public class Serializable : Selmelio.Core.iSerializable
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("class")]
		public string Class { get; set; }

		[JsonProperty("domid")]
		public string DomId { get; set; }

		[JsonProperty("html")]
		public string Html { get; set; }

		[JsonProperty("htmlBefore")]
		public string HtmlBefore { get; set; }

		[JsonProperty("htmlAfter")]
		public string HtmlAfter { get; set; }

		[JsonProperty("spid")]
		public string Spid { get; set; }

		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("index")]
		public int Index { get; set; }

		[JsonProperty("active")]
		public int Active { get; set; }

		[JsonIgnore]
		public Types Type { get; set; }

		/// <summary>
		/// The enum is written to JSON as its name through ToName, while Type itself is ignored.
		/// </summary>
		[JsonProperty("type")]
		public string _Type { get => Type.ToName(); }

		[JsonProperty("fields")]
		public Field[] Fields { get; set; }

		[JsonProperty("containerLibrary", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public Selmelio.Module.Pages3.LibrarySections.PageLayoutEditorDetails? ContainerLibrary { get; set; }

		[JsonProperty("pageContainers", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public Selmelio.Module.Pages3.PageSection.Serializable[]? PageContainers { get; set; }

		[JsonProperty("inputColumns")]
		public int NumberOfColumns { get; set; } = 2;
	}

}

/// <summary>
/// Equality and ordering depend only on ListOrder, so two different fields with the same ListOrder
/// count as equal.
/// </summary>
public class EditorTabField : IEquatable<EditorTabField>, IComparable<EditorTabField>
{

	/// <summary>
	/// Converts the item field to its serializable form once; later changes to the
	/// DatastoreItemField are not picked up through this object.
	/// </summary>
	internal EditorTabField(DatastoreItemField field, int listOrder) : this(field.ToSerializable(), listOrder)
	{
	}

	/// <summary>
	/// Spid, ItemId and FieldName are copied from the serializable at construction and do not
	/// change afterwards.
	/// </summary>
	internal EditorTabField(Field serializable, int listOrder)
	{
		Serializable = serializable;
		Spid = serializable.Spid;
		ItemId = serializable.Id;
		FieldName = serializable.FieldName;
		ListOrder = listOrder;
	}

	public string Spid { get; }
	public int ItemId { get; }
	public string FieldName { get; }
	internal int ListOrder { get; set; }
	public Selmelio.Sitepages.CMS.Field Serializable { get; }

	public Selmelio.Sitepages.CMS.Field ToSerializable() => Serializable;

	public bool Equals(EditorTabField? other)
	{
		return ListOrder == other.ListOrder;
	}

	/// <summary>
	/// Returns -1, 0 or 1 by comparing ListOrder, which is what List.Sort in EditorTab.Sort relies
	/// on.
	/// </summary>
	public int CompareTo(EditorTabField? other)
	{
		if (ListOrder == other.ListOrder)
		{
			return 0;
		}
		if (ListOrder > other.ListOrder)
		{
			return 1;
		}

		return -1;
	}
}

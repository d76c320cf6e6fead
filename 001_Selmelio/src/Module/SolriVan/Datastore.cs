/*
 * Exposes a datastore's settings as typed C# accessors over string key/value data: tab layouts,
 * field definitions, their image, number, option and HTML settings, and per-breakpoint field
 * variants. DatastoreTab reads its name and a comma-separated field list from the owning Datastore
 * under keys derived from its number, and writes them back through Datastore.Update.
 * DatastoreField wraps one field-definition item and reads its settings from Data. It builds its
 * Html, Image, Options and Tools helpers through Cached factories, which Reload invalidates and
 * UpdateProperty triggers after each write. ToItemField turns a definition into a runtime item
 * field, Model is its JSON-serializable shape, and DatastoreItemFieldCombo copies a definition
 * under suffixed names to create media-query variants.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Linq;

namespace Selmelio.Module.SolriVan
{
    public class DatastoreTab
    {
        /// <summary>
        /// The datastore whose Data this tab reads and whose Update method receives every write, so
        /// a tab keeps no values of its own.
        /// </summary>
        private Datastore Datastore { get;}
        /// <summary>
        /// Suffix for this tab's storage keys; for example, tab 3 uses "tabname3" and
        /// "editfields3".
        /// </summary>
        private int Number {  get; }
        public DatastoreTab(Datastore datastore, int number)
        {
            Datastore = datastore;
            Number = number;
        }
        /// <summary>
        /// Every tab, including tab 1, puts its number after "tabname", so tab 1 reads "tabname1".
        /// </summary>
        private string TabNameKey
        {
            get
            {
                return "tabname" + Number;
            }
        }
        /// <summary>
        /// Unlike the name key, tab 1 uses the bare "editfields" key and only later tabs add their
        /// number, so tab 2 reads "editfields2".
        /// </summary>
        private string EditFieldsKey
        {
            get
            {
                return Number == 1 ? "editfields" : "editfields" + Number;
            }
        }
        public string Name
        {
            get
            {
                return Datastore.Data.Get(TabNameKey);
            }
            set
            {
                Datastore.Update(TabNameKey, value);
            }
        }

        /// <summary>
        /// The getter lowercases and trims the whole stored string and only then splits on commas,
        /// so spaces next to inner commas survive: " A, b " becomes ["a", " b"]. An empty stored
        /// string yields one empty entry. The setter joins with commas and replaces the whole
        /// stored list.
        /// </summary>
        public string[] Fields
        {
            get 
            { 
                return Datastore.Data.Get(EditFieldsKey).ToLower().Trim().Split(','); 
            }
            set
            {
                Datastore.Update(EditFieldsKey, value.Join(","));
            }
        }
        /// <summary>
        /// Lowercases the name to match the getter's casing and does nothing if it is already
        /// listed. Otherwise it appends the name and writes the full list back. Entries stored with
        /// a leading space do not match, so such a name can end up listed twice.
        /// </summary>
        public void AppendField(string fieldName)
        {
            fieldName = fieldName.ToLower();
            var fields = this.Fields.ToList();
            if (fields.Contains(fieldName))
            {
                return;
            }
            fields.Add(fieldName);
            this.Fields = fields.ToArray();
        }
        /// <summary>
        /// Works like AppendField, but inserts the new name at position 0 so it shows first. An
        /// existing name stays where it is.
        /// </summary>
        public void PrependField(string fieldName)
        {
            fieldName = fieldName.ToLower();
            var fields = this.Fields.ToList();
            if (fields.Contains(fieldName))
            {
                return;
            }
            fields.Insert(0, fieldName);
            this.Fields = fields.ToArray();
        }
        /// <summary>
        /// List.Remove drops only the first matching entry, so an earlier duplicate leaves one copy
        /// behind. When the name is absent, nothing is written.
        /// </summary>
        public void RemoveField(string fieldName)
        {
            fieldName = fieldName.ToLower();
            var fields = this.Fields.ToList();
            if (!fields.Contains(fieldName))
            {
                return;
            }
            fields.Remove(fieldName);
            this.Fields = fields.ToArray();
        }

    }

    /// <summary>
    /// A field definition: one item whose Data holds a datastore field's settings, such as type,
    /// label, flags and image or option settings.
    /// </summary>
    public class DatastoreField : OfItem
    {
        public const string Spid_ = "spids-fields";
        public const string Table = "calfields";

        public DatastoreField(DatastoreItem item) : base(item)
        {
            // Each helper is built from this field, so it reads the same Data. Reload invalidates
            // all four, and the next access builds them again from current values.
            _Html = new Cached<DatastoreFieldHtml>(() => { return new DatastoreFieldHtml(this); });
            _Image = new Cached<DatastoreFieldImageProperties>(() => { return new DatastoreFieldImageProperties(this); });
            _Options = new Cached<DatastoreFieldOptionsProperties>(() => { return new DatastoreFieldOptionsProperties(this); });
            _Tools = new Cached<DatastoreFieldTools>(() => { return new DatastoreFieldTools(this); });
        }
        /// <summary>
        /// Looked up again through WEBSITE.Datastores on every access using Spid, not stored on the
        /// field.
        /// </summary>
        public Datastore Datastore
        {
            get
            {
                return WEBSITE.Datastores.Get(this.Spid);
            }
        }
        /// <summary>
        /// Lowercased with the invariant culture, so lookups do not depend on the stored casing.
        /// </summary>
        public string Spid
        {
            get
            {
                return this.Data.Get("spid").ToLowerInvariant();
            }
        }
        /// <summary>
        /// Falls back to Name through OrDefault when no label is stored, then capitalizes the
        /// result. The setter stores the raw value, so reading it back can differ in casing.
        /// </summary>
        public string Label
        {
            get
            {
                return this.Data.Get("label").OrDefault(this.Name).Capitalize();
            }
            set
            {
                this.Data.Update("label", value);
            }
        }
        /// <summary>
        /// Lowercased and trimmed. This is the key item values are stored under, and the base for
        /// combo variant names such as "name_small".
        /// </summary>
        public override string Name
        {
            get
            {
                return this.Data.Get("name").ToLowerInvariant().Trim();
            }
        }
        public bool IsRequired
        {
            get
            {
                return this.Data.Get<bool>("required");
            }
        }
        public bool IsDisabled
        {
            get
            {
                return this.Data.Get<bool>("disabled");
            }
        }
        public bool IsMediaQueryCombo
        {
            get
            {
                return this.Data.Get<bool>("iscombo");
            }
        }
        public bool IsCustomData
        {
            get
            {
                return this.Data.Get<bool>("iscustomdata");
            }
        }
        /// <summary>
        /// The setter converts the bool with ToInteger before storing it through the definition's
        /// item, while the getter reads it back as a bool.
        /// </summary>
        public bool ReloadTabOnChange
        {
            get
            {
                return this.Data.Get<bool>("reloadtabonchange");
            }
            set
            {
                this.DatastoreItem.Update("reloadtabonchange", value.ToInteger());
            }
        }

        /// <summary>
        /// Lowercased, and "text" when nothing is stored. This value drives the FieldTypes lookup
        /// in ToItemField and the hints added by DescriptionGetter.
        /// </summary>
        public string Type
        {
            get
            {
                return this.Data.Get("fieldtype").ToLowerInvariant().OrDefault("text");
            }
            set
            {
                this.DatastoreItem.Update("fieldtype", value);
            }
        }
        /// <summary>
        /// Falls back to 1 through OrDefault when no column count is stored.
        /// </summary>
        public int Columns
        {
            get
            {
                return this.Data.Get<int>("numberofcolumns").OrDefault(1);
            }
        }
        public string ParentIdKey
        {
            get
            {
                return this.Data.Get("parentidkey");
            }
        }

        /// <summary>
        /// Invalidates all four cached helpers, so values read after a write come from current data
        /// and not from an earlier build.
        /// </summary>
        public override void Reload()
        {
            _Html.Invalidate();
            _Image.Invalidate();
            _Options.Invalidate();
            _Tools.Invalidate();
        }
        /// <summary>
        /// Backing cache for Html. The same pattern repeats for Image, Options and Tools, each
        /// exposed through a public property that reads Value.
        /// </summary>
        private Cached<DatastoreFieldHtml> _Html { get; }
        public DatastoreFieldHtml Html
        {
            get
            {
                return _Html.Value;
            }
        }
        private Cached<DatastoreFieldImageProperties> _Image { get; }
        public DatastoreFieldImageProperties Image
        {
            get
            {
                return _Image.Value;
            }
        }
        private Cached<DatastoreFieldOptionsProperties> _Options { get; }
        public DatastoreFieldOptionsProperties Options
        {
            get
            {
                return _Options.Value;
            }
        }
        private Cached<DatastoreFieldTools> _Tools { get; }
        public DatastoreFieldTools Tools
        {
            get
            {
                return _Tools.Value;
            }
        }
        public string Description
        {
            get
            {
                return DescriptionGetter();
            }
        }
        /// <summary>
        /// Starts from the stored description and adds a type-specific hint: a date format line in
        /// front for date and datetime fields, or a sentence about resizing after it for image
        /// fields. Other types return the stored text unchanged.
        /// </summary>
        private string DescriptionGetter()
        {
            string d = this.Data.Get("description");
            switch (this.Type)
            {
                case "date":
                    // The date hints are joined with "\r\n", while the image sentences are
                    // prefixed with "\n".
                    d = "MM/DD/YYYY\r\n" + d;
                    break;
                case "datetime":
                    d = "MM/DD/YYYY 24:MM\r\n" + d;
                    break;
                case "image":
                    // A width or height above 0 means some resizing applies. With both at 0, the
                    // "will not be modified" sentence is added, whatever the constraint code.
                    if (this.Image.Width > 0 || this.Image.Height > 0)
                    {
                        // The code is uppercased so "w" and "W" both match. For example, with "w",
                        // a width of 300 and a height of 0, the text gains "scaled to 300px wide
                        // only if the image uploaded is wider". An unknown code with a size set
                        // adds nothing.
                        switch (this.Image.Constraints.ToUpperInvariant())
                        {
                            case "C":
                                d += "\nThe image uploaded will be scaled and cropped to fill " + this.Image.Width + "px wide by " + this.Image.Height + "px high if the image uploaded is a different size.";
                                break;
                            case "W":
                                d += "\nThe image will be scaled to " + this.Image.Width + "px wide only if the image uploaded is wider.";
                                break;
                            case "H":
                                d += "\nThe image will be scaled to " + this.Image.Height + "px high only if the image uploaded is higher.";
                                break;
                            case "CO":
                                d += "\nThe image uploaded will be cropped to " + this.Image.Width + "px wide by " + this.Image.Height + "px high if the image uploaded is a different size.";
                                break;
                            case "WF":
                                d += "\nThe image uploaded will be scaled to a width of " + this.Image.Width + "px.";
                                break;
                            case "HF":
                                d += "\nThe image uploaded will be scaled to a height of " + this.Image.Height + "px.";
                                break;
                            case "F":
                                d += "\nThe image uploaded must be " + this.Image.Width + "px wide by " + this.Image.Height + "px high (otherwise it will become distorted).";
                                break;

                        }
                    }
                    else
                    {
                        d += "\nThe image uploaded will not be modified.";
                    }
                    break;
            }
            return d;
        }
        /// <summary>
        /// Writes one raw setting through the definition item and then calls Reload. Without the
        /// reload, cached helpers could keep returning values read before the write.
        /// </summary>
        public void UpdateProperty(string property, string value)
        {
            this.DatastoreItem.Update(property, value);
            Reload();
        }
        /// <summary>
        /// Looks up the runtime class for Type in the SolriVan FieldTypes registry and creates it
        /// with a (DatastoreItem, DatastoreField) constructor. It returns false with a message when
        /// the type is unknown, when the object is not a DatastoreItemField, or when creation
        /// throws.
        /// </summary>
        internal bool ToItemField(DatastoreItem datastoreItem, out DatastoreItemField datastoreItemField, out string errorMessage)
        {
            System.Type fieldType;
            if (!WEBSITE.SolriVanAPI().FieldTypes.Get(this.Type, out fieldType))
            {
                errorMessage = "could not find type [" + this.Type + "]";
                datastoreItemField = null;
                return false;
            }
            try
            {
                // Activator.CreateInstance throws MissingMethodException if no constructor fits
                // these two arguments. An exception thrown inside the constructor arrives wrapped
                // in TargetInvocationException, so the message reported is the wrapper's.
                datastoreItemField = Activator.CreateInstance(fieldType, new object[] { datastoreItem, this }) as DatastoreItemField;
                if (datastoreItemField == null)
                {
                    errorMessage = "boxing didn't work";
                    datastoreItemField = null;
                    return false;
                }
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                datastoreItemField = null;
                return false;
            }
        }
        /// <summary>
        /// Gets or creates a definition named fieldName in the same datastore and copies this
        /// field's settings onto it. The success flag and message from CopyFrom are not passed on,
        /// so callers get the field either way.
        /// </summary>
        public DatastoreField CopyTo(string fieldName)
        {
            DatastoreField newField = this.Datastore.Fields().GetOrCreate(fieldName);
            string errorMessage;
            newField.CopyFrom(this, out errorMessage);
            return newField;
        }
        /// <summary>
        /// Copies every stored setting except id, name and spid, so the target keeps its own
        /// identity and datastore and takes on the rest. Reload is not called here, so cached
        /// helpers on this field may still reflect earlier data.
        /// </summary>
        public bool CopyFrom(DatastoreField field, out string errorMessage)
        {
            var data = new Dictionary<string, string>();
            data.Extend(field.Data.Data);
            data.Remove("id");
            data.Remove("name");
            data.Remove("spid");
            return this.Data.Update(data, out errorMessage);
        }
        /// <summary>
        /// Takes a snapshot built from the getters. Description therefore includes the generated
        /// date or image hints, Label the capitalized fallback, and Type the "text" default.
        /// </summary>
        public Model ToModel()
        {
            return new Model()
            {
                Spid = this.Spid,
                Name = this.Name,
                Label = this.Label,
                IsRequired = this.IsRequired,
                IsDisabled = this.IsDisabled,
                IsMediaQueryCombo = this.IsMediaQueryCombo,
                IsCustomData = this.IsCustomData,
                ReloadTabOnChange = this.ReloadTabOnChange,
                Type = this.Type,
                Description = this.Description,
                Columns = this.Columns,
                Options = this.Options.Value,
                ImageConstraints = this.Image.Constraints,
                AutoImageResizeWidth = this.Image.Width,
                Height = this.Image.Height,
                IsImageAnchorEnabled = this.Image.IsAnchorEnabled
            };
        }

        /// <summary>
        /// JSON shape of a field definition. Flags are kept as nullable ints under the stored key
        /// names, with bool? wrappers marked JsonIgnore. DefaultValueHandling.Ignore leaves out
        /// null values, since null is the default for these types; a stored 0 is still written.
        /// </summary>
        public class Model : OfItemData<DatastoreField>
        {
            public Model() { }
            /// <summary>
            /// Ties a new model to the given datastore through its Spid and sets the field name.
            /// </summary>
            public Model(Datastore datastore, string name)
            {
                this.Name = name;
                this.Spid = datastore.Spid;
            }
            [JsonProperty("spid")]
            public string Spid { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("label")]
            public string Label { get; set; }
            [JsonProperty("required", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? _IsRequired { get; set; }
            [JsonIgnore]
            public bool? IsRequired
            {
                get
                {
                    return _IsRequired?.ToBool();
                }
                set
                {
                    _IsRequired = value?.ToInteger();
                }
            }
            [JsonProperty("disabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? _IsDisabled { get; set; }
            [JsonIgnore]
            public bool? IsDisabled
            {
                get
                {
                    return _IsDisabled?.ToBool();
                }
                set
                {
                    _IsDisabled = value?.ToInteger();
                }
            }
            [JsonProperty("iscombo", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? _IsMediaQueryCombo { get; set; }
            [JsonIgnore]
            public bool? IsMediaQueryCombo
            {
                get
                {
                    return _IsMediaQueryCombo?.ToBool();
                }
                set
                {
                    _IsMediaQueryCombo = value?.ToInteger();
                }
            }
            [JsonProperty("iscustomdata", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? _IsCustomData { get; set; }
            [JsonIgnore]
            public bool? IsCustomData
            {
                get
                {
                    return _IsCustomData?.ToBool();
                }
                set
                {
                    _IsCustomData = value?.ToInteger();
                }
            }
            [JsonProperty("reloadtabonchange", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? _ReloadTabOnChange { get; set; }
            [JsonIgnore]
            public bool? ReloadTabOnChange
            {
                get
                {
                    return _ReloadTabOnChange?.ToBool();
                }
                set
                {
                    _ReloadTabOnChange = value?.ToInteger();
                }
            }
            [JsonProperty("fieldtype", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Type { get; set; }
            [JsonProperty("description", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Description { get; set; }
            [JsonProperty("options", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Options { get; set; }
            [JsonProperty("parentidkey", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string ParentIdKey { get; set; }
            /// <summary>
            /// Setter only. It turns an enum member into a type name by replacing underscores with
            /// hyphens and stripping leading and trailing hyphens. If ToName returns the member
            /// name, code_csharp becomes "code-csharp" and _enum becomes "enum". Setting null
            /// clears Type.
            /// </summary>
            [JsonIgnore]
            public Types? FieldType
            {
                set
                {
                    if (!value.HasValue)
                    {
                        this.Type = null;
                        return;
                    }
                    this.Type = value.Value.ToName().DoReplace("_", "-").StripStarting("-").StripTrailing("-");
                }
            }
            [JsonProperty("constraints", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string ImageConstraints { get; set; }
            /// <summary>
            /// Serialized under "width"; ToModel fills it from Image.Width.
            /// </summary>
            [JsonProperty("width", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? AutoImageResizeWidth { get; set; }
            [JsonProperty("height", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? Height { get; set; }
            [JsonProperty("numberofcolumns", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? Columns { get; set; }
            [JsonProperty("isanchorenabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int? _IsImageAnchorEnabled { get; set; }
            [JsonIgnore]
            public bool? IsImageAnchorEnabled
            {
                get
                {
                    return _IsImageAnchorEnabled?.ToBool();
                }
                set
                {
                    _IsImageAnchorEnabled = value?.ToInteger();
                }
            }
            /// <summary>
            /// OnEditor and OnChange are callbacks carried with the model in memory and are never
            /// serialized.
            /// </summary>
            [JsonIgnore]
            public Action<Editor> OnEditor { get; set; }
            [JsonIgnore]
            public Action OnChange { get; set; }
            /// <summary>
            /// This method and the three after it set one flag or value and return the same
            /// instance, so calls can be chained.
            /// </summary>
            public Model SetCustomData()
            {
                this.IsCustomData = true;
                return this;
            }
            public Model EnableReload()
            {
                this.ReloadTabOnChange = true;
                return this;
            }
            public Model SetColumns(int columns)
            {
                this.Columns = columns;
                return this;
            }
            public Model ReadOnly()
            {
                this.IsDisabled = true;
                return this;
            }
        }

        public enum Types
        {
            text,
            toggle,
            app,
            button,
            code_csharp,
            code_html,
            code_java,
            code_javascript,
            code_json,
            code_mixed,
            code_xml,
            collection_selector,
            color,
            column_offset,
            column_size,
            country,
            css_background,
            css_background_size,
            css_color,
            css_plain,
            css_font,
            css_font_weight,
            css_justify_content,
            css,
            css_text_align,
            css_time,
            css_unit,
            email,
            google_font,
            html_full,
            html,
            fontawesome,
            image,
            menu_selector,
            menu_item_selector,
            money,
            number_selector,
            pid,
            password,
            phonenumber,
            printer,
            province,
            province_canada,
            animation,
            _enum,
            textarea_small,
            textarea,
            time,
            toggle_multi,
            youtube,
            date,
            datetime,
            @file
        }

    }
    /// <summary>
    /// Groups per-breakpoint variants of one item field. Each variant is a separate definition and
    /// item field named after the base field with a suffix.
    /// </summary>
    public class DatastoreItemFieldCombo
    {
        private DatastoreItemField DatastoreItemField { get; }
        /// <summary>
        /// Variant item fields, kept in the order they were added.
        /// </summary>
        public List<DatastoreItemField> Fields { get; } = new List<DatastoreItemField>();
        public DatastoreItemFieldCombo(DatastoreItemField datastoreItemField)
        {
            this.DatastoreItemField = datastoreItemField;
        }
        public bool IsEnabled { get; set; }
        public bool BaseIsVisible { get; set; }
        /// <summary>
        /// Flattens the state into a Serializable, converting each variant through its own
        /// ToSerializable.
        /// </summary>
        public Serializable ToSerializable()
        {
            Serializable r = new Serializable();
            r.IsEnabled = IsEnabled;
            r.Fields = Fields.Select(f => { return f.ToSerializable(); } ).ToArray();
            r.BaseIsVisible = BaseIsVisible;
            return r;
        }
        /// <summary>
        /// Set only by AddMediaQuery, so the six variants are added at most once per combo
        /// instance.
        /// </summary>
        public bool IsMediaQueryAdded
        {
            get;
            private set;
        }
        /// <summary>
        /// Enables the combo, marks the base field as hidden, and adds variants in a fixed order:
        /// small, medium, three tablet sub-variants, then large. Variants that cannot be loaded are
        /// skipped, so Fields may hold fewer than six entries.
        /// </summary>
        public void AddMediaQuery()
        {
            if (IsMediaQueryAdded)
            {
                return;
            }
            this.IsMediaQueryAdded = true;
            this.IsEnabled = true;
            this.BaseIsVisible = false;
            Add("small", "For Phones");
            Add("medium", "For Tablets");
            Add("mediumsmall", "Tablets: Portrait");
            Add("mediummedium", "Tablets: Other");
            Add("mediumlarge", "Tablets: Landscape");
            Add("large", "For Desktops");
        }
        /// <summary>
        /// Lowercases the suffix so variant names match the lowercased Name. A variant is added
        /// only when GetComboField succeeds.
        /// </summary>
        private void Add(string suffix, string label)
        {
            suffix = suffix.ToLowerInvariant();
            DatastoreItemField field;
            if (GetComboField(suffix, label, out field))
            {
                this.Fields.Add(field);
            }
        }
        /// <summary>
        /// Builds the variant name from the base field name, for example "padding" with "small"
        /// gives "padding_small". If no such definition exists, it copies the base definition under
        /// that name and relabels it. Then it gets or creates the item field, sets its label and
        /// returns true, or returns false if that step fails.
        /// </summary>
        private bool GetComboField(string suffix, string label, out DatastoreItemField field)
        {
            string name = DatastoreItemField.Field.Name + "_" + suffix;
            string errorMessage;
            if (!DatastoreItemField.Item.Datastore.Fields().Exists(name))
            {
                if (suffix == "mediumsmall" || suffix == "mediummedium" || suffix == "mediumlarge")
                {
                    DatastoreField newField = this.DatastoreItemField.Field.CopyTo(name);
                    newField.UpdateProperty("label", label);
                    // For the three tablet sub-variants, the new item value starts from the item's
                    // "_medium" value, read with Get<int>, so it is stored as an integer.
                    this.DatastoreItemField.Item.Update(name, this.DatastoreItemField.Item.Data.Get<int>(this.DatastoreItemField.Field.Name + "_medium"));
                }
                else
                {
                    this.DatastoreItemField.Field.CopyTo(name).UpdateProperty("label", label);
                }
            }
            if (this.DatastoreItemField.Item.Fields().GetOrCreate(name, out field, out errorMessage))
            {
                field.Label = label;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// JSON form of the combo. Note the camel-case "baseIsVisible" key next to the lowercase
        /// "isenabled" and "fields".
        /// </summary>
        public class Serializable : iSerializable
        {
            [JsonProperty("isenabled")]
            public bool IsEnabled { get; set; }
            [JsonProperty("fields")]
            public Field[] Fields { get; set; }
            [JsonProperty("baseIsVisible")]
            public bool BaseIsVisible { get; set; }
        }

    }
    /// <summary>
    /// Reads the "draftmode" flag from a field definition. ToDict emits it under the camel-case
    /// "draftMode" key.
    /// </summary>
    public class DatastoreFieldDraftModeProperties
    {

        private DatastoreField Field { get; }
        public DatastoreFieldDraftModeProperties(DatastoreField field)
        {
            this.Field = field;
        }
        public bool IsEnabled
        {
            get
            {
                return Field.Data.Get<bool>("draftmode");
            }
        }
        public DICT ToDict()
        {
            DICT r = new DICT();
            r["draftMode"] = this.IsEnabled;
            return r;
        }
    }
    /// <summary>
    /// Exposes the raw HTML stored before and after a field. ToDict maps these values to
    /// "htmlBefore" and "htmlAfter".
    /// </summary>
    public class DatastoreFieldHtml 
    {
        private DatastoreField Field { get; }
        public DatastoreFieldHtml(DatastoreField field)
        {
            this.Field = field;
        }
        public string Before
        {
            get
            {
                return Field.Data.Get("htmlbefore");
            }
        }
        public string After
        {
            get
            {
                return Field.Data.Get("htmlafter");
            }
        }
        public DICT ToDict()
        {
            DICT r = new DICT();
            r["htmlAfter"] = this.After;
            r["htmlBefore"] = this.Before;
            return r;
        }

    }
    
    /// <summary>
    /// Image settings of a field definition. A width and height of 0 are treated by
    /// DescriptionGetter as "no resizing".
    /// </summary>
    public class DatastoreFieldImageProperties
    {
        private DatastoreField Field { get; }
        public DatastoreFieldImageProperties(DatastoreField field)
        {
            this.Field = field;
        }
        public int Width
        {
            get
            {
                return Field.Data.Get<int>("width");
            }
        }
        public int Height
        {
            get
            {
                return Field.Data.Get<int>("height");
            }
        }
        public string Constraints
        {
            get
            {
                return Field.Data.Get("constraints");
            }
        }
        /// <summary>
        /// These three getters return the stored crop strings as they are.
        /// </summary>
        public string CropXField
        {
            get
            {
                return Field.Data.Get("cropxfield");
            }
        }
        public string CropYField
        {
            get
            {
                return Field.Data.Get("cropyfield");
            }
        }
        public string CropUrlField
        {
            get
            {
                return Field.Data.Get("cropurlfield");
            }
        }
        /// <summary>
        /// The setter passes the bool straight to the definition item's Update, unlike
        /// ReloadTabOnChange, which converts it to an integer first.
        /// </summary>
        public bool IsAnchorEnabled
        {
            get
            {
                return Field.Data.Get<bool>("isanchorenabled");
            }
            set
            {
                Field.DatastoreItem.Update("isanchorenabled", value);
            }
        }


    }

    /// <summary>
    /// Number-input settings of a field definition, read as doubles.
    /// </summary>
    public class DatastoreFieldNumberProperties : iDictable
    {
        private DatastoreField Field { get; }
        public DatastoreFieldNumberProperties(DatastoreField field)
        {
            this.Field = field;
        }
        public double Limit
        {
            get
            {
                return Field.Data.Get<double>("limit");
            }
        }
        public double Minimum
        {
            get
            {
                return Field.Data.Get<double>("min");
            }
        }
        public double Maximum
        {
            get
            {
                return Field.Data.Get<double>("max");
            }
        }
        public double IncrementBy
        {
            get
            {
                return Field.Data.Get<double>("inc");
            }
        }
        public bool IsRange
        {
            get
            {
                return Field.Data.Get<bool>("range");
            }
        }

        /// <summary>
        /// Builds the client settings. IsRange is sent as an integer, and a Maximum of 0 is
        /// replaced by 100, so min 0 with max 0 is sent as a 0 to 100 range.
        /// </summary>
        public DICT ToDict()
        {
            var c = new DICT();
            c["limit"] = Limit;
            c["min"] = Minimum;
            c["max"] = Maximum;
            c["inc"] = IncrementBy;
            c["range"] = IsRange.ToInteger();
            if (Maximum == 0)
            {
                c["max"] = 100;
            }
            return c;
        }
    }
    /// <summary>
    /// One option entry: a value paired with a display label, turned into a DICT with "value" and
    /// "label" keys.
    /// </summary>
    public class DatastoreFieldOption : iDictable
    {
        public DatastoreFieldOption(object value, string label)
        {
            this.Value = value;
            this.Label = label;
        }
        public object Value { get; }
        public string Label { get; }

        public DICT ToDict()
        {
            var w = new DICT();
            w["value"] = this.Value;
            w["label"] = this.Label;
            return w;
        }
    }
    /// <summary>
    /// Options settings of a field definition. Value is the raw "options" string that ToModel
    /// copies into the model.
    /// </summary>
    public class DatastoreFieldOptionsProperties 
    {
        DatastoreField _Field { get; }
        
        public DatastoreFieldOptionsProperties(DatastoreField field)
        {
            this._Field = field;
        }
        public string Value
        {
            get
            {
                return _Field.Data.Get("options");
            }
            // Writes through the definition item without calling Reload, unlike UpdateProperty.
            set
            {
                _Field.DatastoreItem.Update("options", value);
            }
        }
        public bool ShowId
        {
            get
            {
                return _Field.Data.Get<bool>("showid");
            }
        }
    }
}

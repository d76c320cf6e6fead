/*
 * Maps a fixed set of contact fields (name, company, email, phones, address, province, country,
 * postal code) onto one record, so that the same item can carry several contacts side by side
 * under different key prefixes. Every read and write goes through Get/Update, which prepend Prefix
 * to the bare field key before touching the item's record. Rendering helpers (ToString, ToHtml,
 * ToList), editor and input builders, and dictionary conversions all sit on top of those typed
 * properties. The nested Serializable type is a JSON snapshot of the same fields. The nested
 * Model<T> is a detached set of values that turns into create/update dictionaries for an item.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module.SolriVan;
using static Selmelio.Module.SolriVan.DatastoreField;
using Selmelio.Module.Do;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// Holds no field values of its own. Each property reads or writes the wrapped item's record
    /// live, so two instances over the same item and prefix see each other's changes at once.
    /// </summary>
    public class OfItemContactInfo : iContactInfo
    {
        public OfItem Item { get; }
        /// <summary>
        /// Resolved through Item on every access rather than cached, so it follows whatever record
        /// the item currently exposes.
        /// </summary>
        public Record Data { get { return Item.Data; } }

        public OfItemContactInfo(OfItem item) : this(item, string.Empty) { }
        public OfItemContactInfo(OfItem item, string prefix) : this(item, prefix, string.Empty) { }

        /// <summary>
        /// Prepended to every bare key before storage. For example, Prefix "billing_" turns "city"
        /// into the record key "billing_city". LabelPrefix is prepended only to editor labels in
        /// AddTo and AddAddressTo.
        /// </summary>
        public string Prefix { get; } = "";
        public string LabelPrefix { get; } = string.Empty;
        public OfItemContactInfo(OfItem item, string prefix, string labelPrefix)
        {
            Item = item;
            Prefix = prefix;
            LabelPrefix = labelPrefix;
        }

        /// <summary>
        /// Typed counterpart of Get(string). The conversion to T is left to the record's own
        /// Get&lt;T&gt;; this method only adds the prefix.
        /// </summary>
        public T Get<T>(string key)
        {
            return Data.Get<T>(Prefix + key);
        }

        public void Update(string key, string value)
        {
            Data.Update(Prefix + key, value);
        }

        public void Update(string key, DateTime value)
        {
            Data.Update(Prefix + key, value);
        }

        public void Update(string key, int value)
        {
            Data.Update(Prefix + key, value);
        }

        public void Update(string key, double value)
        {
            Data.Update(Prefix + key, value);
        }

        public void Update(string key, bool value)
        {
            Data.Update(Prefix + key, value);
        }

        /// <summary>
        /// Every string property getter funnels through here. Overriding it changes how all of them
        /// read, including GetProvince and the rendering methods.
        /// </summary>
        public virtual string Get(string key)
        {
            return Data.Get(Prefix + key);
        }

        /// <summary>
        /// Registers all twelve fields with the editor tab against the item's datastore id and item
        /// id. Company and email are widened to two columns. Keys are prefixed and labels carry
        /// LabelPrefix, so a tab can show more than one contact block without clashing.
        /// </summary>
        public virtual void AddTo(EditorTab editorTab)
        {
            editorTab.AddFields(Item.DatastoreItem.Spid, Item.Id,
                new TextField(Prefix + "company", LabelPrefix + "Company").SetColumns(2),
                new TextField(Prefix + "firstname", LabelPrefix + "First Name"),
                new TextField(Prefix + "lastname", LabelPrefix + "Last Name"),
                new TextField(Prefix + "email", LabelPrefix + "E-mail Address").SetColumns(2),
                new TextField(Prefix + "phone", LabelPrefix + "Phone Number"),
                new TextField(Prefix + "phone2", LabelPrefix + "Alternate Phone Number"),
                new TextField(Prefix + "address1", LabelPrefix + "Address (line 1)"),
                new TextField(Prefix + "address2", LabelPrefix + "Address (line 2)"),
                new TextField(Prefix + "city", LabelPrefix + "City"),
                new TextField(Prefix + "pcode", LabelPrefix + "Postal / Zip Code"),
                new ProvinceField(Prefix + "province", LabelPrefix + "Province / State"),
                new CountryField(Prefix + "country", LabelPrefix + "Country")
            );
        }

        /// <summary>
        /// Same address subset as AddTo, for tabs that need only the postal address without name,
        /// company, email or phones.
        /// </summary>
        public void AddAddressTo(EditorTab editorTab)
        {
            editorTab.AddFields(Item.DatastoreItem.Spid, Item.Id,
                new TextField(Prefix + "address1", LabelPrefix + "Address (line 1)"),
                new TextField(Prefix + "address2", LabelPrefix + "Address (line 2)"),
                new TextField(Prefix + "city", LabelPrefix + "City"),
                new TextField(Prefix + "pcode", LabelPrefix + "Postal / Zip Code"),
                new ProvinceField(Prefix + "province", LabelPrefix + "Province / State"),
                new CountryField(Prefix + "country", LabelPrefix + "Country")
            );
        }

        [PropertyAttribute("company")]
        public virtual string Company
        {
            get { return Get("company"); }
            set { Update("company", value); }
        }

        /// <summary>
        /// Joins first and last name and trims, so a missing part leaves no stray space: FirstName
        /// "" and LastName "lee" give " lee", then "lee", and that result is passed to Capitalize.
        /// </summary>
        public virtual string FullName
        {
            get { return (FirstName + " " + LastName).Trim().Capitalize(); }
        }

        [PropertyAttribute("firstname", "First Name")]
        public virtual string FirstName
        {
            get { return Get("firstname"); }
            set { Update("firstname", value); }
        }
        [PropertyAttribute("lastname", "Last Name")]
        public virtual string LastName
        {
            get { return Get("lastname"); }
            set { Update("lastname", value); }
        }

        /// <summary>
        /// Returns a trimmed, lower-cased form of what is stored. The record itself is not
        /// rewritten, so the stored value can still differ in case or spacing.
        /// </summary>
        [PropertyAttribute("email", "E-Mail Address")]
        public virtual string Email
        {
            get { return Get("email").Trim().ToLower(); }
            set { Update("email", value); }
        }

        [PropertyAttribute("phone", "Phone Number", InputFieldTypes.Phone)]
        public virtual string Phone
        {
            get { return Get("phone"); }
            set { Update("phone", value); }
        }

        [PropertyAttribute("phone2", "Mobile Phone", InputFieldTypes.Phone)]
        public virtual string Phone2
        {
            get { return Get("phone2"); }
            set { Update("phone2", value); }
        }

        public virtual string Address
        {
            get { return (Address1 + " " + Address2).Trim(); }
        }

        [PropertyAttribute("address1", "Address (line 1)")]
        public virtual string Address1
        {
            get { return Get("address1"); }
            set { Update("address1", value); }
        }
        [PropertyAttribute("address2", "Address (line 2)")]
        public virtual string Address2
        {
            get { return Get("address2"); }
            set { Update("address2", value); }
        }

        [PropertyAttribute("city", "City")]
        public virtual string City
        {
            get { return Get("city"); }
            set { Update("city", value); }
        }

        /// <summary>
        /// Converts between the stored code and a Province object via Provinces.ToProvince. The
        /// setter dereferences value.Code, so it needs a non-null Province.
        /// </summary>
        public Province Province
        {
            get { return Provinces.ToProvince(ProvinceCode); }
            set { ProvinceCode = value.Code; }
        }

        /// <summary>
        /// Reading this property can write to the record, because GetProvince stores a corrected
        /// code when it finds one.
        /// </summary>
        [PropertyAttribute("province", "Province", InputFieldTypes.Selector)]
        public virtual string ProvinceCode
        {
            get { return GetProvince(); }
            set { Update("province", value); }
        }

        /// <summary>
        /// Reads the raw province code and returns it unchanged when it is empty or when
        /// Provinces.FixProvinceCode reports no correction.
        /// </summary>
        private string GetProvince()
        {
            var province = Get("province");

            if (province.IsEmpty())
                return province;

            if (!Provinces.FixProvinceCode(province, out var fixedCode))
                return province;

            // Stores the corrected code back through the setter, so later reads find the fixed
            // value directly and FixProvinceCode no longer needs to rewrite it.
            ProvinceCode = fixedCode;

            return fixedCode;
        }

        public Country Country
        {
            get { return Countries.ToCountry(CountryCode); }
            set { CountryCode = value.Code; }
        }

        [PropertyAttribute("country", "Country", InputFieldTypes.Selector)]
        public virtual string CountryCode
        {
            get { return Get("country"); }
            set { Update("country", value); }
        }

        [PropertyAttribute("pcode", "Postal Code")]
        public virtual string PostalCode
        {
            get { return Get("pcode"); }
            set { Update("pcode", value); }
        }

        #region ToString

        /// <summary>
        /// Builds a plain-text block with one line per non-empty part, in a fixed order: name,
        /// company, address, city/province, country, postal code, phone.
        /// </summary>
        public override string ToString()
        {
            return
                StringItem(FullName) +
                StringItem(Company) +
                StringItem(Address) +
                StringItem(City + " " + ProvinceCode) +
                StringItem(CountryCode) +
                StringItem(PostalCode) +
                StringItem(Phone);
        }

        /// <summary>
        /// Only the exact empty string is dropped; any other value, including whitespace, gets its
        /// own line ending in Environment.NewLine.
        /// </summary>
        string StringItem(string value)
        {
            if (value != "") return value + Environment.NewLine;
            return string.Empty;
        }

        #endregion

        #region ToHtml

        public string ToHtml()
        {
            return
                HtmlItem("fullname", FullName) +
                HtmlItem("email", Email) +
                HtmlItem("address", Address) +
                HtmlItem("city", City + " " + ProvinceCode) +
                HtmlItem("country", CountryCode) +
                HtmlItem("postalcode", PostalCode) +
                HtmlItem("phone", Phone);
        }

        /// <summary>
        /// The value is HTML-encoded; the tag is inserted as is into the class attribute, and every
        /// caller in this class passes a fixed literal for it.
        /// </summary>
        string HtmlItem(string tag, string value)
        {
            if (value != "") return "<div class=\"" + tag + "\">" + WebUtility.HtmlEncode(value) + "</div>";
            return string.Empty;
        }

        #endregion

        #region GetFields

        /// <summary>
        /// Returns the field models without binding them to an item or adding label prefixes. The
        /// two address lines are text areas with a size argument of 40, unlike the plain text
        /// fields used in AddTo.
        /// </summary>
        public Model[] GetFields()
        {
            return new Model[]
            {
                new TextField(Prefix + "company", "Company"),
                new TextField(Prefix + "firstname", "First Name"),
                new TextField(Prefix + "lastname", "Last Name"),
                new TextField(Prefix + "email", "E-Mail Address"),
                new TextField(Prefix + "phone", "Phone Number"),
                new TextField(Prefix + "phone2", "Mobile Phone"),
                new TextAreaField(Prefix + "address1", "Address (Line 1)", 40),
                new TextAreaField(Prefix + "address2", "Address (Line 2)", 40),
                new TextField(Prefix + "city", "City"),
                new ProvinceField(Prefix + "province", "Province"),
                new CountryField(Prefix + "country", "Country"),
                new TextField(Prefix + "pcode", "Postal Code")
            };
        }

        /// <summary>
        /// Collects non-empty display lines for list rendering. Unlike ToString, this shows the
        /// country's Name instead of its code and includes email but not company.
        /// </summary>
        public List<string> ToList()
        {
            var list = new List<string>();

            if (FullName != "")
                list.Add(FullName);

            if (!Email.IsEmpty())
                list.Add(Email);

            if (!Address.IsEmpty())
                list.Add(Address);

            // Concatenating Province relies on that object's string conversion; the check only
            // looks at City, so the province part is whatever ToProvince returned for the current
            // code.
            if (!City.IsEmpty())
                list.Add(City + " " + Province);

            if (!CountryCode.IsEmpty())
                list.Add(Country.Name);

            if (!PostalCode.IsEmpty())
                list.Add(PostalCode);

            if (!Phone.IsEmpty())
                list.Add(Phone);

            return list;
        }

        #endregion

        /// <summary>
        /// Formats "City, CODE" when both are set. For example, City "Halifax" with an empty
        /// ProvinceCode gives just "Halifax".
        /// </summary>
        public string CityProvince
        {
            get
            {
                // With no city, it falls back to the full province name when ToProvince finds a
                // match, otherwise to an empty string.
                if (City.IsEmpty()) return Province != null ? Province.Name : string.Empty;
                if (ProvinceCode.IsEmpty()) return City;
                return (City + ", " + ProvinceCode).Trim();
            }
        }

        /// <summary>
        /// A contact counts as empty unless it has both a first and a last name, so a record with
        /// only a company or address still returns true.
        /// </summary>
        public bool IsEmpty()
        {
            if (FirstName.IsEmpty() || LastName.IsEmpty()) return true;
            return false;
        }

        /// <summary>
        /// Fills a caller-supplied template, encoding each value before it is substituted. An empty
        /// template yields an empty string without reading any fields.
        /// </summary>
        public string ToHtml(string template)
        {
            if (template.IsEmpty()) return string.Empty;

            return template
                .PopulatePlaceholder("name", WebUtility.HtmlEncode(FullName))
                .PopulatePlaceholder("firstname", WebUtility.HtmlEncode(FirstName))
                .PopulatePlaceholder("lastname", WebUtility.HtmlEncode(LastName))
                .PopulatePlaceholder("phone", WebUtility.HtmlEncode(Phone))
                .PopulatePlaceholder("pcode", WebUtility.HtmlEncode(PostalCode))
                .PopulatePlaceholder("address", WebUtility.HtmlEncode(Address))
                .PopulatePlaceholder("city", WebUtility.HtmlEncode(City))
                .PopulatePlaceholder("cityprovince", WebUtility.HtmlEncode(CityProvince))

                .PopulatePlaceholder("company", WebUtility.HtmlEncode(Company))
                .PopulatePlaceholder("email", WebUtility.HtmlEncode(Email))
                .PopulatePlaceholder("province", WebUtility.HtmlEncode(ProvinceCode))
                .PopulatePlaceholder("country", WebUtility.HtmlEncode(CountryCode));
        }

        /// <summary>
        /// Writes a batch of bare keys in one call to the datastore item, adding Prefix to each.
        /// Null values are skipped, so a missing value leaves the stored field untouched instead of
        /// clearing it.
        /// </summary>
        public void Update(Dictionary<string, string> data)
        {
            var updateData = new Dictionary<string, string>();

            foreach (var key in data.Keys)
                if (data[key] != null)
                    updateData[Prefix + key] = data[key];

            Item.DatastoreItem.Update(updateData);
        }

        /// <summary>
        /// Reads the other contact's values under its own prefix and writes them under this one's.
        /// This copies between different prefixes, or between items, in one batch. Email arrives
        /// trimmed and lower-cased, and province as returned by GetProvince.
        /// </summary>
        public void CopyFrom(OfItemContactInfo info)
        {
            Update(info.ToDictionary());
        }

        /// <summary>
        /// Just the reverse direction of CopyFrom: the target pulls from this instance.
        /// </summary>
        public void CopyTo(OfItemContactInfo info)
        {
            info.CopyFrom(this);
        }

        /// <summary>
        /// Applies a Serializable snapshot through the record's validating update. Null fields are
        /// dropped and the remaining keys are prefixed before the write.
        /// </summary>
        public bool Update(Serializable model, out string errorMessage)
        {
            var toUpdate = new Dictionary<string, string>();

            foreach (var kvp in model.ToDictionary())
                if (kvp.Value != null) toUpdate[Prefix + kvp.Key] = kvp.Value;

            // When nothing is left to write, the record is not touched and the call reports
            // success with a null message.
            if (toUpdate.Any())
                return Item.Data.Update(toUpdate, out errorMessage);

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Keys are bare (no prefix), which is the form that Update(Dictionary) and CopyFrom
        /// expect. Values come from the properties, so email is normalized and province may be
        /// corrected.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>()
            {
                { "firstname", FirstName },
                { "lastname", LastName },
                { "phone", Phone },
                { "phone2", Phone2 },
                { "pcode", PostalCode },
                { "address1", Address1 },
                { "address2", Address2 },
                { "city", City },
                { "province", ProvinceCode },
                { "country", CountryCode },
                { "company", Company },
                { "email", Email }
            };
        }

        /// <summary>
        /// Requires names, first address line, city, postal code, province and country. Company,
        /// email, phones and the second address line are optional.
        /// </summary>
        public virtual bool IsValid()
        {
            if (FirstName.IsEmpty() || LastName.IsEmpty() || Address1.IsEmpty() || City.IsEmpty() || PostalCode.IsEmpty() || ProvinceCode.IsEmpty() || CountryCode.IsEmpty())
                return false;
            return true;
        }

        /// <summary>
        /// Builds an input form pre-filled with current values under bare keys, ignoring Prefix.
        /// Name and phone fields keep the default required setting of AddField, while address,
        /// province, country and postal code are set to optional.
        /// </summary>
        public virtual Input ToDoInput()
        {
            var input = new Input();
            input.AddField("First Name", InputFieldTypes.Line, "firstname", FirstName);
            input.AddField("Last Name", InputFieldTypes.Line, "lastname", LastName);
            input.AddField("Cell Phone", InputFieldTypes.Line, "phone", Phone);
            input.AddField("Address", InputFieldTypes.Line, "address1", Address1).IsRequired = false;
            input.AddField("Address (line 2)", InputFieldTypes.Line, "address2", Address2).IsRequired = false;
            input.AddField("City", InputFieldTypes.Line, "city", City).IsRequired = false;
            // Province and country selectors come from the APIExtensions helpers rather than
            // AddField, so they are created separately, marked optional, and appended to the field
            // list by hand.
            var provinceField = Selmelio.Module.Do.APIExtensions.Province(Province);
            provinceField.IsRequired = false;
            input.Fields.Add(provinceField);
            var countryField = Selmelio.Module.Do.APIExtensions.Country(Country);
            countryField.IsRequired = false;
            input.Fields.Add(countryField);
            input.AddField("Postal Code", InputFieldTypes.Line, "pcode", PostalCode).IsRequired = false;
            return input;
        }

        public virtual Serializable ToSerializable()
        {
            return new Serializable(this);
        }

        /// <summary>
        /// Adds empty (not pre-filled) name, email and phone fields under prefixed keys. Company is
        /// added only when requested and then spans two columns.
        /// </summary>
        public static void AddBasicFieldsTo(Input input, string prefix, bool includeCompany)
        {
            if (includeCompany)
                input.AddField("Company", InputFieldTypes.Line, prefix + "company").Columns = 2;

            input.AddField("First Name", InputFieldTypes.Line, prefix + "firstname");
            input.AddField("Last Name", InputFieldTypes.Line, prefix + "lastname");
            input.AddField("E-Mail Address", InputFieldTypes.Line, prefix + "email");
            input.AddField("Phone", InputFieldTypes.Line, prefix + "phone");
        }

        public static void AddBasicFieldsTo(Input input, bool includeCompany)
        {
            AddBasicFieldsTo(input, string.Empty, includeCompany);
        }

        /// <summary>
        /// Adds empty address fields under prefixed keys. Only the second address line is marked
        /// optional, and the province and country selectors are filled with their option lists.
        /// </summary>
        public static void AddAddressFieldsTo(Input input, string prefix)
        {
            input.AddField("Address (line 1)", InputFieldTypes.Line, prefix + "address1");
            input.AddField("Address (line 2)", InputFieldTypes.Line, prefix + "address2").IsRequired = false;
            input.AddField("City", InputFieldTypes.Line, prefix + "city");
            input.AddField("Postal Code", InputFieldTypes.Line, prefix + "pcode");
            input.AddField("Province/State", InputFieldTypes.Selector, prefix + "province").AddProvinces();
            input.AddField("Country", InputFieldTypes.Selector, prefix + "country").AddCountries();
        }

        public static void AddAddressFieldsTo(Input input)
        {
            AddAddressFieldsTo(input, string.Empty);
        }

        /// <summary>
        /// Instance variant of AddAddressFieldsTo: it pre-fills current values but always uses bare
        /// keys, whatever Prefix is set.
        /// </summary>
        public void AddAddressFields(Input input)
        {
            input.AddField("Address (line 1)", InputFieldTypes.Line, "address1", Address1);
            input.AddField("Address (line 2)", InputFieldTypes.Line, "address2", Address2).IsRequired = false;
            input.AddField("City", InputFieldTypes.Line, "city", City);
            input.AddField("Postal Code", InputFieldTypes.Line, "pcode", PostalCode);
            input.AddField("Province/State", InputFieldTypes.Selector, "province", ProvinceCode).AddProvinces();
            input.AddField("Country", InputFieldTypes.Selector, "country", CountryCode).AddCountries();
        }

        /// <summary>
        /// Plain snapshot of all twelve fields. Its JSON names equal the bare record keys, so a
        /// deserialized snapshot maps straight onto the record through ToDictionary.
        /// </summary>
        public class Serializable : iSerializable
        {
            public Serializable() { }
            public Serializable(OfItemContactInfo i)
            {
                Company = i.Company;
                FirstName = i.FirstName;
                LastName = i.LastName;
                Email = i.Email;
                Phone = i.Phone;
                Phone2 = i.Phone2;
                Address1 = i.Address1;
                Address2 = i.Address2;
                City = i.City;
                ProvinceCode = i.ProvinceCode;
                CountryCode = i.CountryCode;
                PostalCode = i.PostalCode;
            }

            [JsonProperty("company")]
            public string Company { get; set; }

            [JsonProperty("firstname")]
            public string FirstName { get; set; }

            [JsonProperty("lastname")]
            public string LastName { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("phone")]
            public string Phone { get; set; }

            [JsonProperty("phone2")]
            public string Phone2 { get; set; }

            [JsonProperty("address1")]
            public string Address1 { get; set; }

            [JsonProperty("address2")]
            public string Address2 { get; set; }

            [JsonProperty("city")]
            public string City { get; set; }

            [JsonProperty("province")]
            public string ProvinceCode { get; set; }

            [JsonProperty("country")]
            public string CountryCode { get; set; }

            [JsonProperty("pcode")]
            public string PostalCode { get; set; }

            /// <summary>
            /// Builds the bare-key dictionary through the Include helper. Update(Serializable, out
            /// string) skips any null value that ends up in it anyway.
            /// </summary>
            public Dictionary<string, string> ToDictionary()
            {
                var data = new Dictionary<string, string>();
                return data
                    .Include("company", Company)
                    .Include("firstname", FirstName)
                    .Include("lastname", LastName)
                    .Include("email", Email)
                    .Include("phone", Phone)
                    .Include("phone2", Phone2)
                    .Include("address1", Address1)
                    .Include("address2", Address2)
                    .Include("city", City)
                    .Include("province", ProvinceCode)
                    .Include("country", CountryCode)
                    .Include("pcode", PostalCode);
            }
        }

        /// <summary>
        /// Detached set of contact values for an item of type T. It does not touch the record until
        /// its ToCreate or ToUpdate output is applied. Its properties are JsonIgnore, so they stay
        /// out of the base type's JSON handling, and they reach storage only through those
        /// dictionaries.
        /// </summary>
        public class Model<T> : OfItemData<T> where T : OfItem
        {
            public Model() : this(string.Empty) { }
            public Model(string prefix)
            {
                ContactPrefix = prefix;
            }

            /// <summary>
            /// Reads bare keys from the given values; the prefix only affects the keys that
            /// ToCreate and ToUpdate later write. Phone2 is not read here, so it stays null and is
            /// left out of those dictionaries.
            /// </summary>
            public Model(string prefix, Dictionary<string, string> values) : this(prefix)
            {
                Company = values.Get("company");
                LastName = values.Get("lastname");
                FirstName = values.Get("firstname");
                Email = values.Get("email");
                Phone = values.Get("phone");
                Address1 = values.Get("address1");
                Address2 = values.Get("address2");
                City = values.Get("city");
                ProvinceCode = values.Get("province");
                CountryCode = values.Get("country");
                PostalCode = values.Get("pcode");
            }

            /// <summary>
            /// Copies every field except Phone2 from another model while taking a new prefix, so
            /// the same values can be stored under a different contact block.
            /// </summary>
            public Model(string prefix, Model<T> copyFrom) : this(prefix)
            {
                Company = copyFrom.Company;
                LastName = copyFrom.LastName;
                FirstName = copyFrom.FirstName;
                Email = copyFrom.Email;
                Phone = copyFrom.Phone;
                Address1 = copyFrom.Address1;
                Address2 = copyFrom.Address2;
                City = copyFrom.City;
                ProvinceCode = copyFrom.ProvinceCode;
                CountryCode = copyFrom.CountryCode;
                PostalCode = copyFrom.PostalCode;
            }

            /// <summary>
            /// Fixed at construction; every key this model emits in ToCreate and ToUpdate is built
            /// from it.
            /// </summary>
            [JsonIgnore]
            private string ContactPrefix { get; }

            [JsonIgnore]
            public string Company { get; set; }

            [JsonIgnore]
            public string LastName { get; set; }

            [JsonIgnore]
            public string FirstName { get; set; }

            [JsonIgnore]
            public string Email { get; set; }

            [JsonIgnore]
            public string Phone { get; set; }

            [JsonIgnore]
            public string Phone2 { get; set; }

            [JsonIgnore]
            public string Address1 { get; set; }

            [JsonIgnore]
            public string Address2 { get; set; }

            [JsonIgnore]
            public string City { get; set; }

            [JsonIgnore]
            public string ProvinceCode { get; set; }

            [JsonIgnore]
            public string CountryCode { get; set; }

            [JsonIgnore]
            public string PostalCode { get; set; }

            /// <summary>
            /// Starts from the base creation data and adds each non-null field under its prefixed
            /// key. Empty strings are still written, while null means leave the field out.
            /// </summary>
            public override Dictionary<string, string> ToCreate()
            {
                var data = base.ToCreate();

                if (Company != null) data[ContactPrefix + "company"] = Company;
                if (FirstName != null) data[ContactPrefix + "firstname"] = FirstName;
                if (LastName != null) data[ContactPrefix + "lastname"] = LastName;
                if (Email != null) data[ContactPrefix + "email"] = Email;
                if (Phone != null) data[ContactPrefix + "phone"] = Phone;
                if (Phone2 != null) data[ContactPrefix + "phone2"] = Phone2;
                if (Address1 != null) data[ContactPrefix + "address1"] = Address1;
                if (Address2 != null) data[ContactPrefix + "address2"] = Address2;
                if (City != null) data[ContactPrefix + "city"] = City;
                if (ProvinceCode != null) data[ContactPrefix + "province"] = ProvinceCode;
                if (CountryCode != null) data[ContactPrefix + "country"] = CountryCode;
                if (PostalCode != null) data[ContactPrefix + "pcode"] = PostalCode;

                return data;
            }

            /// <summary>
            /// Adds only fields that are non-null and differ from what the item already stores
            /// under the prefixed key. For example, City "Oslo" against a stored "Oslo" adds
            /// nothing, while "Bergen" adds "city" under ContactPrefix.
            /// </summary>
            public override Dictionary<string, string> ToUpdate(T item)
            {
                var data = base.ToUpdate(item);

                if (Company != null && item.Data.Get(ContactPrefix + "company") != Company) data[ContactPrefix + "company"] = Company;
                if (FirstName != null && item.Data.Get(ContactPrefix + "firstname") != FirstName) data[ContactPrefix + "firstname"] = FirstName;
                if (LastName != null && item.Data.Get(ContactPrefix + "lastname") != LastName) data[ContactPrefix + "lastname"] = LastName;
                if (Email != null && item.Data.Get(ContactPrefix + "email") != Email) data[ContactPrefix + "email"] = Email;
                if (Phone != null && item.Data.Get(ContactPrefix + "phone") != Phone) data[ContactPrefix + "phone"] = Phone;
                if (Phone2 != null && item.Data.Get(ContactPrefix + "phone2") != Phone2) data[ContactPrefix + "phone2"] = Phone2;
                if (Address1 != null && item.Data.Get(ContactPrefix + "address1") != Address1) data[ContactPrefix + "address1"] = Address1;
                if (Address2 != null && item.Data.Get(ContactPrefix + "address2") != Address2) data[ContactPrefix + "address2"] = Address2;
                if (City != null && item.Data.Get(ContactPrefix + "city") != City) data[ContactPrefix + "city"] = City;
                if (ProvinceCode != null && item.Data.Get(ContactPrefix + "province") != ProvinceCode) data[ContactPrefix + "province"] = ProvinceCode;
                if (CountryCode != null && item.Data.Get(ContactPrefix + "country") != CountryCode) data[ContactPrefix + "country"] = CountryCode;
                if (PostalCode != null && item.Data.Get(ContactPrefix + "pcode") != PostalCode) data[ContactPrefix + "pcode"] = PostalCode;

                return data;
            }

            public string FullName()
            {
                return (FirstName + " " + LastName).Trim();
            }

            /// <summary>
            /// Builds a two-column form holding the basic fields followed by the address fields,
            /// all under the given prefix. ReceiveCreateInput reads the posted form back.
            /// </summary>
            public static Input GetCreateInput(string title, string prefix, bool includeCompany)
            {
                var input = new Input() { Type = Input.Types.Form, NumberOfColumns = 2, Title = title };
                AddBasicFieldsTo(input, prefix, includeCompany);
                AddAddressFieldsTo(input, prefix);
                return input;
            }

            /// <summary>
            /// Counterpart of GetCreateInput: reads the posted form values under the same prefix
            /// into a new model, which also uses that prefix for storage.
            /// </summary>
            public static Model<T> ReceiveCreateInput(SolriVanRequest req, string prefix)
            {
                var data = new Model<T>(prefix);
                ReceiveBasicInputTo(req.Post, prefix, data);
                ReceiveAddressInputTo(req.Post, prefix, data);
                return data;
            }

            /// <summary>
            /// Returns only the posted keys that are actually present, still carrying the prefix.
            /// Phone2 is not in the key list, so it is never collected.
            /// </summary>
            public static Dictionary<string, string> ReceiveCreateInputFrom(SolriVanRequest req, string prefix)
            {
                var keys = new string[] { prefix + "company", prefix + "firstname", prefix + "lastname", prefix + "email", prefix + "phone", prefix + "address1", prefix + "address2", prefix + "city", prefix + "pcode", prefix + "province", prefix + "country" };
                var values = new Dictionary<string, string>();
                foreach (var key in keys)
                    if (req.Post.TryGetValue(key, out var value))
                        values[key] = value;

                return values;
            }

            public static Input GetCreateInput(bool includeCompany)
            {
                return GetCreateInput("Contact Information", string.Empty, includeCompany);
            }

            public static Input GetAddressInput()
            {
                var input = new Input() { Title = "Address Information" };
                AddAddressFieldsTo(input);
                return input;
            }

            /// <summary>
            /// Assigns name, email and phone from the values, whatever Values.Get returns for them.
            /// </summary>
            public static void ReceiveBasicInputTo(Dictionary<string, string> values, string prefix, Model<T> data)
            {
                data.FirstName = values.Get(prefix + "firstname");
                data.LastName = values.Get(prefix + "lastname");
                data.Email = values.Get(prefix + "email");
                data.Phone = values.Get(prefix + "phone");
                var company = values.Get(prefix + "company");

                // Company is assigned only when non-empty. A blank company therefore leaves the
                // model's current value, which is null on a new model, so ToCreate omits the
                // field.
                if (!company.IsEmpty())
                    data.Company = company;
            }

            public static void ReceiveBasicInputTo(Dictionary<string, string> values, Model<T> data)
            {
                ReceiveBasicInputTo(values, string.Empty, data);
            }

            /// <summary>
            /// Assigns all six address fields under the given prefix, whatever values.Get returns
            /// for each.
            /// </summary>
            public static void ReceiveAddressInputTo(Dictionary<string, string> values, string prefix, Model<T> data)
            {
                data.Address1 = values.Get(prefix + "address1");
                data.Address2 = values.Get(prefix + "address2");
                data.City = values.Get(prefix + "city");
                data.PostalCode = values.Get(prefix + "pcode");
                data.ProvinceCode = values.Get(prefix + "province");
                data.CountryCode = values.Get(prefix + "country");
            }

            public static void ReceiveAddressInputTo(Dictionary<string, string> values, Model<T> data)
            {
                ReceiveAddressInputTo(values, string.Empty, data);
            }

            /// <summary>
            /// Copies all twelve fields, Phone2 included, from a live contact. The values come
            /// through its getters, so email is normalized and province may already be corrected.
            /// </summary>
            public void CopyFrom(OfItemContactInfo contactInfo)
            {
                FirstName = contactInfo.FirstName;
                LastName = contactInfo.LastName;
                Company = contactInfo.Company;
                Email = contactInfo.Email;
                Phone = contactInfo.Phone;
                Phone2 = contactInfo.Phone2;
                Address1 = contactInfo.Address1;
                Address2 = contactInfo.Address2;
                City = contactInfo.City;
                ProvinceCode = contactInfo.ProvinceCode;
                CountryCode = contactInfo.CountryCode;
                PostalCode = contactInfo.PostalCode;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Selmelio.Core;
using Selmelio.Module.Do;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS {
	public class DatabaseRecordContactInfo:iContactInfo {
		public Selmelio.Database.Record Data { get; }

		/// <summary>
		/// With no prefix given, the prefix is empty and the stored keys are the bare field names
		/// such as "city".
		/// </summary>
		public DatabaseRecordContactInfo(Selmelio.Database.Record data): this(data,string.Empty) { }
		public string Prefix { get; } = "";

		public DatabaseRecordContactInfo(Selmelio.Database.Record data, string prefix) {
			this.Data = data;
			this.Prefix = prefix;
		}

		/// <summary>
		/// Every property read comes through here, so the prefix is applied in one place; for
		/// example, with prefix "ship" the key "city" reads the field "shipcity".
		/// </summary>
		public virtual string Get(string key) {
			return this.Data.Get(this.Prefix + key);
		}
		/// <summary>
		/// Used only by the property setters; any status from the record update is dropped.
		/// </summary>
		private void Update(string key, string value) {
			this.Data.Update(this.Prefix + key, value);
		}

		/// <summary>
		/// Null model values are skipped, so they leave the stored field unchanged, while empty
		/// strings are written and clear it. If every value is null, the record is not touched and
		/// the call reports success with a null message.
		/// </summary>
		public bool Update(Model model, out string errorMessage) {
			Dictionary<string, string> data = new Dictionary<string, string>();
			foreach (var item in model.ToDictionary()) {
				if(item.Value != null) {
					data[this.Prefix + item.Key] = item.Value;
				}
			}
			if(data.Count() > 0) {
				return this.Data.Update(data, out errorMessage);
			} else {
				errorMessage = null;
				return true;
			}
		}

		/// <summary>
		/// Field names match the unprefixed storage keys so posted values can be mapped back. First
		/// name, last name and phone are not marked optional; every other field is set to not
		/// required. Province and country use prebuilt fields seeded with the current values.
		/// </summary>
		public virtual Input ToDoInput() {
			Input input = new Input();
			input.AddField("First Name", InputFieldTypes.TextBox, "firstname", FirstName);
			input.AddField("Last Name", InputFieldTypes.TextBox, "lastname", LastName);
			input.AddField("Cell Phone", InputFieldTypes.PhoneNumber, "phone", Phone);
			input.AddField("Address", InputFieldTypes.TextBox, "address1", Address1).IsRequired = false;
			input.AddField("Address (line 2)", InputFieldTypes.TextBox, "address2", Address2).IsRequired = false;
			input.AddField("City", InputFieldTypes.TextBox, "city", City).IsRequired = false;
			var province = APIExtensions.Province(this.Province);
			province.IsRequired = false;
			input.Fields.Add(province);
			var country = APIExtensions.Country(this.Country);
			country.IsRequired = false;
			input.Fields.Add(country);
			input.AddField("Postal Code", InputFieldTypes.TextBox, "pcode", PostalCode).IsRequired = false;
			return input;
		}

		[Property("company")]
		public virtual string Company { get=>this.Get("company"); set=>this.Update("company", value); }
		/// <summary>
		/// For example, first "ann" and an empty last name give "ann " then "ann" after Trim,
		/// before Capitalize is applied.
		/// </summary>
		public virtual string FullName { get=>(this.FirstName + " " + this.LastName).Trim().Capitalize(); }

		[Property("firstname", "First Name")]
		public virtual string FirstName { get => Get("firstname"); set => Update("firstname", value); }
		[Property("lastname", "Last Name")]
		public virtual string LastName { get => Get("lastname"); set => Update("lastname", value); }
		[Property("email", "E-Mail Address")]
		public virtual string Email { get => Get("email"); set => Update("email", value); }
		[Property("phone", "Phone Number", InputFieldTypes.PhoneNumber)]
		public virtual string Phone { get => Get("phone"); set => Update("phone", value); }
		[Property("phone2", "Mobile Phone", InputFieldTypes.PhoneNumber)]
		public virtual string Phone2 { get => Get("phone2"); set => Update("phone2", value); }

		/// <summary>
		/// Trim removes the joining space when one of the lines is empty.
		/// </summary>
		public virtual string Address { get => (this.Address1 + " " + this.Address2).Trim();}

		[Property("address1", "Address (line 1)")]
		public virtual string Address1 { get => Get("address1"); set => Update("address1", value); }
		[Property("address2", "Address (line 2)")]
		public virtual string Address2 { get => Get("address2"); set => Update("address2", value); }
		[Property("city", "City")]
		public virtual string City { get => Get("city"); set => Update("city", value); }
		/// <summary>
		/// Derived from the stored code on each read; assigning null stores a null code.
		/// </summary>
		public Province Province {
			get => Provinces.ToProvince(this.ProvinceCode);
			set => this.ProvinceCode = value?.Code;
		}
		[Property("province", "Province", InputFieldTypes.DropDownList)]
		public virtual string ProvinceCode { get => Get("province"); set => Update("province", value); }
		public Country Country {
			get => Countries.ToCountry(this.CountryCode);
			set => this.CountryCode = value?.Code;
		}

		[Property("country", "Country", InputFieldTypes.DropDownList)]
		public virtual string CountryCode { get => Get("country"); set => Update("country", value); }
		[Property("pcode", "Postal Code")]
		public virtual string PostalCode { get => Get("pcode").Strip(" ").ToUpper(); set => Update("pcode", value); }

		/// <summary>
		/// Each non-empty part goes on its own line. The city line always holds at least the
		/// joining space, so it is never skipped.
		/// </summary>
		public override string ToString() {
			return
				this.StringItem(this.FullName) +
				this.StringItem(this.Email) +
				this.StringItem(this.Address) +
				this.StringItem(this.City + " " + this.ProvinceCode) +
				this.StringItem(this.CountryCode) +
				this.StringItem(this.PostalCode) +
				this.StringItem(this.Phone);
		}

		private string StringItem(string value) {
			if(value != "") {
				return value + Environment.NewLine;
			}
			return string.Empty;
		}

		/// <summary>
		/// Each part becomes a div whose class names the part, with the value HTML-encoded. As in
		/// ToString, the city div is always emitted because of the joining space.
		/// </summary>
		public string ToHtml() {
			return
				this.HtmlItem("fullname", this.FullName) +
				this.HtmlItem("email", this.Email) +
				this.HtmlItem("address", this.Address) +
				this.HtmlItem("city", this.City + " " + this.ProvinceCode) +
				this.HtmlItem("country", this.CountryCode) +
				this.HtmlItem("postalcode", this.PostalCode) +
				this.HtmlItem("phone", this.Phone);
		}

		private string HtmlItem(string tag, string value) {
			if(value != "") {
				return "<div class=\"" + tag + "\">" + WebUtility.HtmlEncode(value) + "</div>";
			}
			return string.Empty;
		}

		/// <summary>
		/// Unlike ToString, this uses the province object's text and the country's name rather than
		/// the raw codes.
		/// </summary>
		public List<string> ToList() {
			List<string> result = new List<string>();
			if(this.FullName != "") { result.Add(this.FullName); }
			if(!this.Email.IsEmpty()) { result.Add(this.Email); }
			if(!this.Address.IsEmpty()) { result.Add(this.Address); }
			if(!this.City.IsEmpty()) { result.Add(this.City + " " + this.Province?.ToString()); }
			if(!this.CountryCode.IsEmpty()) { result.Add(this.Country.Name); }
			if(!this.PostalCode.IsEmpty()) { result.Add(this.PostalCode); }
			if(!this.Phone.IsEmpty()) { result.Add(this.Phone); }
			return result;
		}

		/// <summary>
		/// With no city, this gives the full province name, or an empty string if no province
		/// resolves. With a city, it gives "Ottawa, ON" when a code is stored, or the city alone
		/// otherwise.
		/// </summary>
		public string CityProvince {
			get {
				if (this.City.IsEmpty()) {
					// Use full name of province...
					if (this.Province != null) {
						return this.Province.Name;
					}
					return "";
				}
				String address = this.City;
				if (!this.ProvinceCode.IsEmpty()) {
					return (this.City + ", " + this.ProvinceCode).Trim();
				}
				return address;
			}
		}

		/// <summary>
		/// True when either name is missing, so a contact with only a first name counts as empty.
		/// </summary>
		public bool IsEmpty() {
			if (this.FirstName.IsEmpty() || this.LastName.IsEmpty()) { return true; }
			return false;
		}

		/// <summary>
		/// An empty template gives an empty string. Every substituted value is HTML-encoded, so
		/// field text cannot add markup to the template.
		/// </summary>
		public string ToHtml(string template) {
			if(template.IsEmpty()) { return string.Empty; }
			return
				template
				.ReplacePlaceholder("name", WebUtility.HtmlEncode(this.FullName))
				.ReplacePlaceholder("firstname", WebUtility.HtmlEncode(this.FirstName))
				.ReplacePlaceholder("lastname", WebUtility.HtmlEncode(this.LastName))
				.ReplacePlaceholder("phone", WebUtility.HtmlEncode(this.Phone))
				.ReplacePlaceholder("pcode", WebUtility.HtmlEncode(this.PostalCode))
				.ReplacePlaceholder("address", WebUtility.HtmlEncode(this.Address))
				.ReplacePlaceholder("city", WebUtility.HtmlEncode(this.City))
				.ReplacePlaceholder("cityprovince", WebUtility.HtmlEncode(this.CityProvince))
				.ReplacePlaceholder("company", WebUtility.HtmlEncode(this.Company))
				.ReplacePlaceholder("email", WebUtility.HtmlEncode(this.Email))
				.ReplacePlaceholder("province", WebUtility.HtmlEncode(this.ProvinceCode))
				.ReplacePlaceholder("country", WebUtility.HtmlEncode(this.CountryCode));
		}

		/// <summary>
		/// Null values are skipped and keys get the prefix. Unlike the Model overload, Data.Update
		/// is called even when nothing is left to write.
		/// </summary>
		public bool Update(Dictionary<string, string> data, out string errorMessage) {
			Dictionary<string, string> copy = new Dictionary<string, string>();
			foreach (var key in data.Keys) {
				if (data[key] != null) {
					copy[this.Prefix + key] = data[key];
				}
			}
			return this.Data.Update(copy, out errorMessage);
		}
		/// <summary>
		/// The source's unprefixed dictionary is written under this instance's prefix, so contacts
		/// with different prefixes can copy between each other. Phone2 is not part of ToDictionary
		/// and is not copied.
		/// </summary>
		public bool CopyFrom(DatabaseRecordContactInfo info, out string errorMessage) {
			return this.Update(info.ToDictionary(), out errorMessage);
		}
		public bool CopyTo(DatabaseRecordContactInfo info, out string errorMessage) {
			return info.CopyFrom(this, out errorMessage);
		}

		public bool CopyFrom(OfItemContactInfo info, out string errorMessage) {
			return this.Update(info.ToDictionary(), out errorMessage);
		}
		/// <summary>
		/// Always reports success with a null message, because this Update call returns no status.
		/// </summary>
		public bool CopyTo(OfItemContactInfo info, out string errorMessage) {
			info.Update(this.ToDictionary());
			errorMessage = null;
			return true;
		}

		/// <summary>
		/// Empty strings are used because Update skips null values, which would leave the fields
		/// unchanged. Any error message from the write is discarded.
		/// </summary>
		public void Clear() {
			Dictionary<string, string> data = new Dictionary<string, string>();
			data["firstname"] =  string.Empty; 
			data["lastname"] =  string.Empty; 
			data["phone"] =  string.Empty; 
			data["pcode"] = string.Empty; 
			data["address1"] =  string.Empty; 
			data["address2"] =  string.Empty; 
			data["city"] =  string.Empty; 
			data["province"] =  string.Empty; 
			data["country"] =  string.Empty; 
			data["province"] =  string.Empty; 
			data["country"] =  string.Empty; 
			data["company"] =  string.Empty; 
			data["email"] =  string.Empty; 
			this.Update(data, out string errorMessage);
		}

		/// <summary>
		/// Keys are unprefixed and values are the property reads, so the postal code comes out
		/// normalised. Phone2 is not included.
		/// </summary>
		public Dictionary<string,string> ToDictionary() {
			return new Dictionary<string, string> {
				{ "firstname", this.FirstName },
				{ "lastname", this.LastName },
				{ "phone", this.Phone },
				{ "pcode", this.PostalCode },
				{ "address1", this.Address1 },
				{ "address2", this.Address2 },
				{ "city", this.City },
				{ "province", this.ProvinceCode },
				{ "country", this.CountryCode },
				{ "company", this.Company },
				{ "email", this.Email },
			};
		}

		/// <summary>
		/// Email and phone are not required. Every address field is required, as well as both
		/// names.
		/// </summary>
		public virtual bool IsValid() {
			if (this.FirstName.IsEmpty()) { return false; }
			if (this.LastName.IsEmpty()) { return false; }
			if (this.Address1.IsEmpty()) { return false; }
			if (this.City.IsEmpty()) { return false; }
			if (this.PostalCode.IsEmpty()) { return false; }
			if (this.ProvinceCode.IsEmpty()) { return false; }
			if (this.CountryCode.IsEmpty()) { return false; }
			return true;
		}

		/// <summary>
		/// Reflection runs over the runtime type, so a subclass's attributed properties are
		/// included too. Only keys actually present in the post are returned. Province and Country
		/// carry no attribute, so the codes arrive under "province" and "country" through
		/// ProvinceCode and CountryCode. The keys are unprefixed, which suits passing the result to
		/// Update(Dictionary).
		/// </summary>
		public virtual Dictionary<string, string> ReceiveInput(WebsiteRequest req) {
			Dictionary<string, string> result = new Dictionary<string, string>();
			var properties = this.GetType().GetProperties().Where(p => p.IsDefined(typeof(PropertyAttribute))).Select(p => p.GetCustomAttribute<PropertyAttribute>()).Where(p=>req.Post.ContainsKey(p.Key));
			foreach (var property in properties) {
				result[property.Key] = req.P(property.Key);
			}
			return result;
		}

		/// <summary>
		/// A JSON shape using the same key names as the stored fields, so its dictionary can be
		/// prefixed and written directly by Update(Model).
		/// </summary>
		public class Model: iSerializable {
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
			/// Unlike the outer ToDictionary, this one also carries phone2.
			/// </summary>
			public Dictionary<string,string> ToDictionary() {
				Dictionary<string, string> result = new Dictionary<string, string>();
				return
				result
				.Include("company", this.Company)
				.Include("firstname", this.FirstName)
				.Include("lastname", this.LastName)
				.Include("email", this.Email)
				.Include("phone", this.Phone)
				.Include("phone2", this.Phone2)
				.Include("address1", this.Address1)
				.Include("address2", this.Address2)
				.Include("city", this.City)
				.Include("province", this.ProvinceCode)
				.Include("country", this.CountryCode)
				.Include("pcode", this.PostalCode);
			}
		}
	}
}

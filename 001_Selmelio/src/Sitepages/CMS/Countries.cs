/*
 * Loads countries from a JSON resource embedded in the assembly into a dictionary keyed by
 * upper-case code, built on first access and then reused. Lookups go by code or by name. An
 * ordered list puts Canada and the USA first and the rest by name, and it feeds the HTML select
 * rendering. Country reaches its provinces through a table keyed by country code, and Province
 * sums its taxes into one rate.
 */
using System.Collections.Concurrent;
using Selmelio.Core;
using System.Reflection;
using System.Text;

namespace Selmelio.Sitepages.CMS 
{
	public static class Countries
	{
		public static string ToCountryCode(this string countryName)
		{
			// The key is matched exactly as given. If that fails, the names are searched, and an
			// empty string means no match.
			if (All.TryGetValue(countryName, out var country))
			{
				return country.Code;
			}
			country = All.Values.FirstOrDefault(i => i.Name.IsSameAs(countryName));
			if (country != null) return country.Code;
			return string.Empty;
		}

		private static Dictionary<string, Country> _All;
		public static Dictionary<string, Country> All
        {
			get
            {
				if (_All == null)
                {
					_All = AllGetter();
				}
				return _All;
			}
		}

		const string definitionsPath = "Selmelio.Resources.Templates.countries.json";
		const string MappedDefinitionsPath = "/engine/templates/countries.json";

		private static Dictionary<string, Country> AllGetter()
		{
			var dict = new DICT(Assembly.GetExecutingAssembly().TextResource(definitionsPath));
			Dictionary<string, Country> data = new();
			foreach (DICT item in dict)
			{
				string code = item["code"];
				code = code.ToUpperInvariant();
				string name = item["name"];
				// When the resource lists a code twice, the first name is kept and later ones are
				// ignored.
				if (!data.ContainsKey(code))
                {
					data.Add(code, new Country(code, name));
				}
			}
			return data;
		}

		public static Country Canada => All.Values.FirstOrDefault(c => c.Code == "CA");
		public static Country USA => All.Values.FirstOrDefault(c => c.Code == "US");

		public static string FlagUrl(string countryCode)
		{
			return $"/remote/?action=resource-image&url=/engine/countries/flags/{countryCode}.png";
		}

		public static Country ToCountry(string countryCode)
		{
			if (countryCode.IsEmpty())
			{
				return null;
			}
			// Codes are trimmed and upper-cased to match the keys, so " ca" finds CA.
			return All.Get(countryCode.Trim().ToUpper());
		}

        private static Lazy<List<Country>> _Ordered { get; } = ApplicationExtensions.GetLazy<List<Country>>(OrderedGetter);
		public static List<Country> Ordered => _Ordered.Value;
		private static List<Country> OrderedGetter()
		{
            // Canada and USA are placed first and then excluded from the name-sorted rest, so
            // neither appears twice.
            var ordered = new List<Country>() { Canada, USA };
            ordered.AddRange(All.Values.Except(ordered).OrderBy(c => c.Name));
			return ordered;
        }

		public static string ToHtmlSelect()
		{
			return ToHtmlSelect(new(), Ordered).ToString();
		}

		public static StringBuilder ToHtmlSelect(Dictionary<string,string> attributes, IEnumerable<Country> countries)
		{
			// Each pair is written as key="value" followed by a space, inside the opening select
			// tag.
			StringBuilder attributesString = new(); // render other attributes
			foreach (var item in attributes)
			{
				attributesString.Append(item.Key + "=\"" + item.Value + "\" ");
			}
			// A leading option with an empty value is the unselected placeholder.
			StringBuilder select = new StringBuilder("<select ")
				.Append(attributesString)
				.Append("><option value=\"\">Country</option>");
			foreach (var country in countries)
			{
				select.Append(country.ToHtmlSelectOption());
			}
			return select.Append("</select>");
		}
	}

	public class Country
	{
		public Country(string code, string name)
		{
			Code = code;
			Name = name;
		}
		public string Code { get; private set; }
		public string Name { get; private set; }

		public bool GetProvinces(out ConcurrentDictionary<string, Province> provinces)
		{
			// Returns false when the province table has no entry for this country code.
			return Provinces.ByCountry.TryGetValue(Code, out provinces);
		}
		public string FlagResourceUrl => $"/engine/countries/flags/{Code}.png";

		public string ToHtmlSelectOption()
		{
			return $"<option value=\"{Code}\">{Name}</option>";
		}
	}

	public class Province
	{
		private List<ProvinceTax> _Taxes { get; } = new();
		public Province(string code, string name, string countryCode)
		{
			Code = code;
			Name = name;
			Country = countryCode;
		}
		public Province(string code, string name, string countryCode, double taxRate, string taxName)
		{
			Code = code;
			Name = name;
			Country = countryCode;
			WithTax(taxRate, taxName);
		}
		public string Code { get; private set; }
		public string Name { get; private set; }
		public string Country { get; private set; }
		/// <summary>
		/// Sum of all added taxes, e.g. rates 5 and 9.975 give 14.975; the result is zero when none
		/// were added.
		/// </summary>
		public double TaxRate => _Taxes.Sum(i => i.Rate);
		public string ToHtmlSelectOption()
		{
			return $"<option value=\"{Code}\">{Name}</option>";
		}

		/// <summary>
		/// Returns the same province, so several taxes can be chained onto one instance.
		/// </summary>
		internal Province WithTax(double rate, string name)
        {
			_Taxes.Add(new(rate, name));
			return this;
		}

		public ProvinceTax[] Taxes => _Taxes.ToArray();

		public bool IsCanadian()
		{
			// Matches any country value starting with "CA" in any case; an empty value is not
			// Canadian.
			return !Country.IsEmpty() && Country.StartsWith("CA", StringComparison.InvariantCultureIgnoreCase);
		}
	}

	public class ProvinceTax
	{
		internal ProvinceTax(double rate, string name)
		{
			Rate = rate;
			Name = name;
		}
		public double Rate { get; }
		public string Name { get; }
	}
}

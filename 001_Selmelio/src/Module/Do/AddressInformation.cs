using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

/// <summary>
/// An address as answered in a form: the province and the country by their codes.
/// </summary>
public class AddressInformation : iSerializable
{
    [JsonProperty("address1")] public string Address1 { get; set; }
    [JsonProperty("address2")] public string Address2 { get; set; }
    [JsonProperty("city")] public string City { get; set; }
    [JsonProperty("provincecode")] public string ProvinceCode { get; set; }
    [JsonProperty("countrycode")] public string CountryCode { get; set; }
    [JsonProperty("postalcode")] public string PostalCode { get; set; }
}

using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

/// <summary>
/// The variables of the form fields that an address search fills in, one per part of the
/// address. By default they are the variables of the address fields the module itself adds
/// (ToDoInput, GetAddressInformation).
/// </summary>
public class AddressAutoCompleteFieldMappings : iSerializable
{
    [JsonProperty("address1")] public string Address1 { get; set; } = "address1";
    [JsonProperty("address2")] public string Address2 { get; set; } = "address2";
    [JsonProperty("city")] public string City { get; set; } = "city";
    [JsonProperty("province")] public string Province { get; set; } = "province";
    [JsonProperty("country")] public string Country { get; set; } = "country";
    [JsonProperty("postalcode")] public string PostalCode { get; set; } = "pcode";
}

using Selmelio.Database.Collections;
using Selmelio.Module.Do.Fields;
using Selmelio.Sitepages.CMS;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Do;

/// <summary>
/// API specific extensions to the DataObject Engine Module.
/// </summary>
public static class APIExtensions
{
    private static API API = null;
    private static object APIInitializationLocker = new object();

    /// <summary>
    /// Provides access the the DataObject Engine Module
    /// </summary>
    /// <param name="website"></param>
    /// <returns></returns>
    public static API DoAPI(this Sitepages.CMS.iWebsite website)
    {
        // Fast path without taking the lock once the shared instance exists.
        if (API != null) { return API; }

        // Double-checked creation: the second test inside the lock stops two racing threads from
        // each building an API.
        lock (APIInitializationLocker)
        {
            if (API != null) { return API; }
            // The API is static and shared, so it keeps the website of the first caller; later
            // calls with another website still get this instance.
            return API = new API(website);
        }
    }

    /// <summary>
    /// Creates an input field for an country selection with the correct datas setup
    /// to integrate nicely with our cascading selection funcitonaltiy.
    /// </summary>
    /// <param name="currentValue">The selected country (if applicable)</param>
    /// <returns></returns>
    public static InputField Country(Country currentValue)
    {
        // The variable "country" matches the key GetAddressInformation reads back from the
        // request.
        InputField field = new InputField();
        field.Question = "Country";
        field.Type = InputFieldTypes.SingleSelection;
        field.Variable = "country";
        // Null leaves Value unset, so no country is preselected.
        if (currentValue != null) { field.Value = currentValue.Code; }

        // The option value is the country code, the same form in which Value is stored above.
        foreach (Country country in Countries.Ordered)
        { field.AddOption(country.Name, country.Code); }

        return field;
    }

    /// <summary>
    /// Creates an input field for an province/state selection with the correct datas setup
    /// to integrate nicely with our cascading selection funcitonaltiy.
    /// </summary>
    /// <param name="currentValue">The selected province (if applicable)</param>
    /// <returns></returns>
    public static InputField Province(Province currentValue)
    {
        InputField field = new InputField();
        field.Question = "Province/State";
        field.Type = InputFieldTypes.SingleSelection;
        // The variable "province" matches the key GetAddressInformation reads back from the
        // request.
        field.Variable = "province";
        if (currentValue != null) { field.Value = currentValue.Code; }

        foreach (Province province in Provinces.Ordered)
        { field.AddOption(province.Name, province.Code); }

        return field;
    }

    /// <summary>
    /// Adds the provinces to the input field.
    /// </summary>
    /// <param name="inputField"></param>
    public static void AddProvinces(this InputField inputField)
    {
        // Appends without clearing, so calling this twice duplicates every province.
        foreach (Province province in Provinces.Ordered)
        { inputField.AddOption(province.Name, province.Code); }
    }

    /// <summary>
    /// Adds the countries to the input field
    /// </summary>
    /// <param name="inputField"></param>
    public static void AddCountries(this InputField inputField)
    {
        // Appends without clearing, so calling this twice duplicates every country.
        foreach (Country country in Countries.Ordered)
        { inputField.AddOption(country.Name, country.Code); }
    }

    /// <summary>
    /// Reads the website request as address information
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    public static AddressInformation GetAddressInformation(this WebsiteRequest req)
    {
        return new AddressInformation()
        {
            Address1 = req.Q("address1"),
            Address2 = req.Q("address2"),
            City = req.Q("city"),
            ProvinceCode = req.Q("province"),
            CountryCode = req.Q("country"),
            PostalCode = req.Q("pcode")
        };
    }

    /// <summary>
    /// Creates an input for our cascading selection input
    /// </summary>
    /// <param name="contact"></param>
    /// <returns></returns>
    public static Input ToDoInput(this OfItemContactInfo contact)
    {
        Input input = new Input();
        input.AddField("First Name", InputFieldTypes.ShortText, "firstname", contact.FirstName);
        input.AddField("Last Name", InputFieldTypes.ShortText, "lastname", contact.LastName);
        input.AddField("Cell Phone", InputFieldTypes.Phone, "phone", contact.Phone);

        InputField address1 = input.AddField("Address", InputFieldTypes.ShortText, "address1", contact.Address1);
        address1.IsRequired = false;

        InputField address2 = input.AddField("Address (line 2)", InputFieldTypes.ShortText, "address2", contact.Address2);
        address2.IsRequired = false;

        InputField city = input.AddField("City", InputFieldTypes.ShortText, "city", contact.City);
        city.IsRequired = false;

        // Province and Country build their own fields, so they are appended to Fields directly
        // instead of through AddField.
        InputField province = Province(contact.Province);
        province.IsRequired = false;
        input.Fields.Add(province);

        InputField country = Country(contact.Country);
        country.IsRequired = false;
        input.Fields.Add(country);

        InputField pcode = input.AddField("Postal Code", InputFieldTypes.ShortText, "pcode", contact.PostalCode);
        pcode.IsRequired = false;

        return input;
    }

    internal const string ContactFormPlugin = "ContactFormPlugin";

    /// <summary>
    /// Turns the input into a contact form
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static Input AsContactForm(this Input input)
    {
        // Plugins may be null on a new input; it is created before the name is appended.
        if (input.Plugins == null) input.Plugins = new List<string>();
        // Appending is not checked for duplicates, so calling this twice lists the plugin twice.
        input.Plugins.Add(ContactFormPlugin);
        return input;
    }

    /// <summary>
    /// Modifies the input to add the Google Places AutoComplete as a field. 
    /// </summary>
    /// <param name="input"></param>
    /// <param name="apiKey"></param>
    /// <param name="variable"></param>
    /// <returns></returns>
    public static Input WithGooglePlacesAutoComplete(this Input input, string apiKey, string variable, AddressAutoCompleteFieldMappings mappings)
    {
        if (input.Plugins == null) input.Plugins = new List<string>();
        input.Plugins.Add("GoogleMapPlacesAutocomplete");

        // Fields may be null, so the list is created before the insert below.
        if (input.Fields == null) input.Fields = new List<InputField>();

        // With no field matching the Address1 mapping, the search field goes first; otherwise it
        // takes that field's place and pushes it down one.
        int index = 0;
        InputField field = input.Fields.FirstOrDefault(i => i.Variable == mappings.Address1);
        if (field != null) { index = input.Fields.IndexOf(field); }

        input.Fields.Insert(index, new GooglePlacesAutocomplete(variable, "Search for Address") { APIKey = apiKey }.WithMappings(mappings));
        // Records which variable holds the search field, under the metadata key
        // "GooglePlacesAutocompleteField".
        input.WithMetaData("GooglePlacesAutocompleteField", variable);
        return input;
    }
}

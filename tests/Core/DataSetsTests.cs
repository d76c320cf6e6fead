/*
 * Checks the data sets that ship with the framework. The city options carry label, value, province
 * and country keys. Each postal code entry resolves its province code to a province name, and that
 * name is used in the entry's option label.
 */
using Selmelio.Sitepages.CMS;

namespace Tests.Core;

/// <summary>
/// The data sets the framework ships (src/Resources/Definitions).
/// </summary>
public class DataSetsTests
{
    [Fact]
    public void The_canadian_cities_and_postal_codes_answer_the_shipped_entries_with_their_province()
    {
        var cities = CanadianCities.ToOptions();
        var codes = CanadianPostalCodes.All;

        Assert.Contains(cities, c => c["label"] == "Montréal, Québec" && c["value"] == "Montréal" && c["province"] == "QC" && c["country"] == "CA");
        Assert.Equal(5, cities.Count);
        var parliament = codes.Single(c => c.PostalCode == "K1A 0A6");
        Assert.Equal(("Ottawa", "ON", "Ontario"), (parliament.City, parliament.ProvinceCode, parliament.Province?.Name));
        Assert.Equal("K1A 0A6: Ottawa, Ontario", parliament.ToOption()["label"]);
        Assert.Equal(3, codes.Count);
    }
}

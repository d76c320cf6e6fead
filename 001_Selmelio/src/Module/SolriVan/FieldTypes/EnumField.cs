/*
 * A search field over the members of an enum type, found by normalized name across the loaded
 * assemblies. Each enum's members are converted once into integer-keyed objects with a title-case
 * label and cached in a static dictionary shared by all instances. Each field instance fetches its
 * set lazily on first use. The stored value is the integer, and a search matches either the
 * member's raw name or its number.
 */
using System.Collections.Concurrent;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType("enum", "Enum Collection")]
public class EnumField : SearchField<EnumField.EnumObject>
{
    /// <summary>
    /// Wraps one enum member. The integer is the stored id, the raw name is matched in searches,
    /// and the label is what is shown.
    /// </summary>
    public class EnumObject
    {
        public EnumObject(int value, string name)
        {
            Value = value;
            Name = name;
            Label = name.ToLabelFromTitleCase();
        }
        public int Value { get; }
        public string Name { get; }
        public string Label { get; }
    }
    /// <summary>
    /// Shared across all fields and threads, keyed by normalized type name.
    /// </summary>
    private static ConcurrentDictionary<string, Dictionary<int, EnumObject>> _EnumCollections { get; } = new();
    /// <summary>
    /// Returns the cached set when there is one. Otherwise it takes the first type, from all types
    /// in the loaded assemblies, whose normalized name equals typeName.
    /// </summary>
    private static Dictionary<int, EnumObject> GetEnumCollection(iWebsite website, string typeName)
    {
        // Try and get from cache.
        if (_EnumCollections.TryGetValue(typeName, out var enumOptions))
            return enumOptions;
        
        // If not found, try and reflect type.
        var enumType = AssemblyExtensions.Assemblies
            .GetAllTypes()
            .Where(t => t.NormalizedName() == typeName)
            .FirstOrDefault();
        // An unknown type name is logged and returns an empty set that is not cached, so each
        // later lookup scans the assemblies again.
        if (enumType == null)
        {
            ConsoleLogger.Important(website, typeof(EnumField), $"Could not find type {typeName} in any assembly.");
            return new Dictionary<int, EnumObject>();
        }
        
        // Get the values from the enum type.
        enumOptions = new Dictionary<int, EnumObject>();
        foreach (var kvp in enumType.ToEnumDictionary())
        {
            enumOptions[kvp.Key] = new EnumObject(kvp.Key, kvp.Value);
        }
        
        // Save to cache.
        _EnumCollections.TryAdd(typeName, enumOptions);
        return enumOptions;
    }
    private string TypeName { get; }
    /// <summary>
    /// Takes the enum type directly. The other constructor reads the type name from the field's
    /// options value instead.
    /// </summary>
    public EnumField(DatastoreItem item, DatastoreField field, Type enumType) : base(item, field)
    {
        TypeName = enumType.NormalizedName();
        _EnumOptions = ApplicationExtensions.GetLazy(EnumOptionsGetter);
    }
    public EnumField(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        TypeName = field.Options.Value;
        _EnumOptions = ApplicationExtensions.GetLazy(EnumOptionsGetter);
    }
    private Lazy<Dictionary<int, EnumObject>> _EnumOptions { get; } 
    private Dictionary<int, EnumObject> EnumOptions => _EnumOptions.Value;
    private Dictionary<int, EnumObject> EnumOptionsGetter()
    {
        return GetEnumCollection(WEBSITE, TypeName);
    }
    /// <summary>
    /// Parses the stored text to an integer and returns that member's label. It returns an empty
    /// string when no member has that value.
    /// </summary>
    public override string GetCurrentValueName(string value)
        => EnumOptions.TryGetValue(value.ToInteger(), out var result) ? GetCurrentValueName(result) : string.Empty;
    public virtual string GetCurrentValueName(EnumObject value) => value.Label;

    public override EnumObject[] GetItemsToSearch()
        => EnumOptions.Values.ToArray();
    public override string GetName(EnumObject item) => item.Label;
    /// <summary>
    /// Matches on the member's raw name or its number. For example, the term "3" finds the member
    /// whose value is 3.
    /// </summary>
    public override Relevance GetRelevance(EnumObject item, Term term)
        => term.GetRelevance(new Phrases(item.Name, item.Value.ToString()));

    /// <summary>
    /// The result id is the integer value, and the label is also added as the "Current Selection"
    /// descriptor.
    /// </summary>
    public override SearchResult ToSearchResult(EnumObject item, Relevance relevance)
        => new SearchResult(relevance, item.Value, item.Label)
            .AddDescriptor("Current Selection", item.Label);
}

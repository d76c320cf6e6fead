using System.Collections;

namespace Selmelio.Core;

/// <summary>
/// Ordered key/value container that can also act as an array; it backs most data exchange here.
/// </summary>
public interface iDict : iDictable, IEnumerable
{
    object this[string key] { get; set; }
    /// <summary>
    /// Integer indexer addresses entries by position, separate from string keys.
    /// </summary>
    object this[int key] { get; set; }
    object Get(string key);
    void Set(string key, object value);
        
    // Used to determine if a DICT is an array/list/object/dictionary
    bool IsArray { get; set; }

    /// <summary>
    /// Used to determine if a field with a key of KEY exists
    /// </summary>
    /// <param name="key">The indexed key of the field to check</param>
    /// <returns>Boolean true/false</returns>
    bool Exists(int key);

    /// <summary>
    /// Used to determine if a field with a key of KEY exists
    /// </summary>
    /// <param name="key">The indexed key of the field to check</param>
    /// <returns>Boolean true/false</returns>
    bool Exists(string key);

    /// <summary>
    /// Returns the first key of the DICT instance
    /// </summary>
    /// <returns>String</returns>
    string First();

    /// <summary>
    /// Returns the last key of the DICT instance
    /// </summary>
    string Last();

    /// <summary>
    /// Returns all keys in order.
    /// </summary>
    string[] K();

    // Combine a DICT into another DICT
    void Extend(iDict dict);
    /// <summary>
    /// Serializes the DICT as JSON.
    /// </summary>
    string ToJson();

    // Allow the removal of a field from the DICT object
    void Remove(string key);

    // Delete all the fields of a DICT
    void RemoveAll();

    // Extend this DICT with the specified FROM DICT using the
    // key/value pairs of the TO Dict
    void ExtendTo(iDict dict);
    /// <summary>
    /// JSON output with indentation, unlike ToJson.
    /// </summary>
    string ToFormattedJSON();
    string ToVars();
    /// <summary>
    /// Builds a SQL clause from the entries, for use in the database clause parameters.
    /// </summary>
    string ToClause();
    string ToClause(string field);
    /// <summary>
    /// Appends a value by position, as for an array DICT.
    /// </summary>
    void  Push(object value);

    int  Count();
    void CopyTo(iDict dict);



    #region MyGeneration Specific Fields
    /// <summary>
    /// The fields in this region mirror common record columns so they need no string lookups.
    /// </summary>
    int Id { get; set; }

    string Spid { get; set; }
    string Action { get; set; }

    int SpidId { get; set; } 
    #endregion

    T Get<T>(string key);
    /// <summary>
    /// Reads the value at a position and converts it to T.
    /// </summary>
    T FromIndex<T>(int index);
    /// <summary>
    /// Reads the first value and converts it to T.
    /// </summary>
    T FirstValue<T>();

    /// <summary>
    /// Flattens values to strings, so nested DICTs lose their structure.
    /// </summary>
    Dictionary<string, string> ToDictionary();

        
}

/// <summary>
/// Anything that can be turned into a DICT.
/// </summary>
public interface iDictable
{
    DICT ToDict();
}

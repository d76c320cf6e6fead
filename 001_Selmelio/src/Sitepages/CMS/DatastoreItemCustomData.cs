/*
 * Keeps a string-to-string map of extra fields for one record, stored as a JSON object in the
 * record's "__custom__" field. The map is parsed lazily from that field and cached; Update changes
 * the cached map and rewrites the whole JSON, while Merge only changes the cached map. Reads
 * return an empty string for any missing or null value.
 */
using Newtonsoft.Json;
using Selmelio.Database;
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS;

public class DatastoreItemCustomData
{
    internal const string Key = "__custom__";

    private const string Prefix = "custom_";

    private Record Record { get; } 

    internal DatastoreItemCustomData(Record record)
    {
        this.Record = record;

        this.All = new Cached<ConcurrentDictionary<string, string>>(AllGetter);
    }

    private string Json()
    {
        return Record.Data.Get(Key);
    }

    private Cached<ConcurrentDictionary<string, string>> All { get; }

    private ConcurrentDictionary<string, string> AllGetter()
    {
        return Convert(Json());
    }

    public void Update(string key, bool value)
    {
        Update(key, value.ToInteger());
    }

    public void Update(string key, int value)
    {
        Update(key, value.ToString());
    }

    public void Update(string key, double value)
    {
        Update(key, value.ToString());
    }

    public void Update(string key, string value)
    {
        // Because Get returns "" for missing keys, setting "" on an absent key returns here
        // without adding the key or writing.
        if (Get(key) == value)
        {
            return;
        }

        // The cached map is changed first, then Write serializes the whole map back into the
        // record.
        All.Value[key] = value;

        Write();
    }

    public void Update(Dictionary<string,string> values)
    {
        bool fWasAnyUpdate = false;

        // Changes are gathered into the cached map and written in one serialization at the end,
        // and only when at least one value differed.
        foreach (KeyValuePair<string,string> pair in values.ToArray())
        {
            if (Get(pair.Key) != pair.Value)
            {
                All.Value[pair.Key] = pair.Value;

                fWasAnyUpdate = true;
            }
        }

        if (fWasAnyUpdate)
        {
            Write();
        }
    }

    public T Get<T>(string key)
    {
        return Get(key).To<T>();
    }

    public string Get(string key)
    {
        if (All.Value.TryGetValue(key, out var value))
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value;
        }

        return string.Empty;
    }

    private void Write()
    {
        // The full map is serialized each time, so the record field always mirrors the entire
        // cached map.
        Record.Update(Key, JsonConvert.SerializeObject(All.Value));
    }

    private ConcurrentDictionary<string, string> Upgrade()
    {
        ConcurrentDictionary<string, string> dict = new ConcurrentDictionary<string, string>();

        // Collects non-empty record fields whose keys start with "custom_", keeping their keys,
        // and stores them as JSON only if any were found.
        foreach (KeyValuePair<string, string> pair in Record.Data.Where(p=>p.Key.StartsWith(Prefix)).ToArray())
        {
            if (!pair.Value.IsEmpty())
            {
                dict.TryAdd(pair.Key, pair.Value);
            }
        }

        if (dict.Any())
        {
            Record.Update(Key, JsonConvert.SerializeObject(dict));            
        }

        return dict;
    }

    internal void Invalidate()
    {
        All.Invalidate();
    }

    internal void Merge(string json)
    {
        // Values from the incoming JSON overwrite or add keys in the cached map; keys absent from
        // the JSON stay, and nothing is written to the record.
        ConcurrentDictionary<string, string> instance = Convert(json);

        foreach (KeyValuePair<string,string> pair in instance)
        {
            All.Value[pair.Key] = pair.Value;
        }
    }

    private static ConcurrentDictionary<string, string> Convert(string json)
    {
        // Blank input or "{}" gives an empty map without parsing, and JSON that fails to parse
        // also gives an empty map.
        if (json.IsEmpty() || json == "{}")
        {
            return new ConcurrentDictionary<string, string>();
        }

        try
        {
            return JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(json);
        }
        catch
        {
            return new ConcurrentDictionary<string, string>();
        }
    }

    public Dictionary<string,string> ToDictionary()
    {
        // Returns a copy, so changes to the result do not touch the cached map.
        Dictionary<string, string> dict = new Dictionary<string, string>();

        foreach (KeyValuePair<string,string> pair in this.All.Value)
        {
            dict[pair.Key] = pair.Value;
        }

        return dict;
    }
}

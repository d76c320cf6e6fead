using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Core
{
    /// <summary>
    /// This object emulates a javascript object (dynamic), but with the functionality
    /// and limitations of the .NET platform.  Because of this, we can convert JSON objects
    /// into DICT objects that are accessible through Razor views.
    /// 
    /// This is the primary class that we use to pass data from server to client that can be parsed
    /// by the client, but is still strongly typed by the server-side code.
    /// </summary>
    /// <date>08/26/2015</date>
    public class DICT : iDict, iDictable, IEnumerable
    {
        // The dictionary is a lazy object, initialized with a generator function 
        // that creates the dictionary object that we need.

        private Lazy<Dictionary<string, object>> _Dictionary { get; }
        public bool IsArray { get; set; }

        /// <summary>
        /// Keys compare case-insensitively, so "ID" and "id" address the same entry. Dictionaries
        /// built by FromJSON and FromJSONArray use the default comparer instead, so a DICT built
        /// from a JSON string matches keys case-sensitively.
        /// </summary>
        private Func<Dictionary<string, object>> DictionaryGetter = () => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// We need a blank object constructor, so that we can create dictionaries on demand
        /// </summary>
        public DICT()
        {
            IsArray = false;
            // The lambda reads DictionaryGetter when the Lazy first evaluates, not now, so a later
            // reassignment of the field (as the JSON constructor does) still takes effect.
            _Dictionary = ActionExtensions.GetLazy<Dictionary<string, object>>(() => DictionaryGetter());
        }
        public DICT(bool fIsArray)
        {
            IsArray = fIsArray;
            _Dictionary = ActionExtensions.GetLazy<Dictionary<string, object>>(() => DictionaryGetter());
        }
        /// <summary>
        /// We need an automatic dictionary extraction constructor, so that we can extract json objects automatically.
        /// </summary>
        /// <param name="json"></param>
        public DICT(string json)
        {

            IsArray = false;
            _Dictionary = ActionExtensions.GetLazy<Dictionary<string, object>>(() => DictionaryGetter());
            if (json == null) json = "{}";
            json = json.Trim();
            // A leading '[' marks the text as a JSON array; its elements become string keys "0",
            // "1", ... and IsArray makes ToJson write them back as a JSON array rather than an
            // object.
            if (json.Left(1) == "[")
            {
                IsArray = true;
                // The getter is swapped before first access, so the lambda from line 52 calls this
                // parser when the Lazy is first read; parsing is deferred until then and a
                // malformed string yields an empty dictionary instead of throwing here.
                DictionaryGetter = () => FromJSONArray(json);
            }
            else
            {
                DictionaryGetter = () => FromJSON(json);
            }

        }
        public IEnumerator GetEnumerator()
        {
            return new DICTENumerator(this);
        }

        public void Add(string key, object value)
        {
            this[key] = value;
        }


        public object Get(string key)
        {
            return this[key];
        }

        public void Set(string key, object value)
        {
            this[key] = value;
        }

        public T Get<T>(string key)
        {
            return Converters.To<T>(this[key]);
        }

        public virtual dynamic this[int key]
        {
            get
            {
                // Integer indexes are the decimal string of the number, matching the keys written
                // by Push and by array parsing.
                return this[key.ToString()];
            }
            set
            {
                this[key.ToString()] = value;
            }
        }


        private object GetValue(string key)
        {
            // Direct access to the hash table
            return _Dictionary.Value[key];
        }


        public virtual dynamic this[string key]
        {
            get
            {
                try
                {
                    if (_Dictionary.Value.ContainsKey(key))
                    {
                        return _Dictionary.Value[key];
                    }
                    else
                    {
                        // A missing key reads as an empty string, never null and never a
                        // KeyNotFoundException; callers test Exists to tell "absent" from "present
                        // but empty".
                        return "";
                    }
                }
                catch
                {
                    // Any failure during lookup, including a null key or a failed lazy parse, also
                    // reads as an empty string.
                    return "";
                }
            }
            set
            {
                // Null is stored as an empty string, so a value read back is never null.
                if (value == null)
                {
                    _Dictionary.Value[key] = string.Empty;
                }
                else
                {
                    _Dictionary.Value[key] = value;
                }
            }

        }

        public void Remove(string fKey)
        {
            if (_Dictionary.Value.ContainsKey(fKey))
            {
                _Dictionary.Value.Remove(fKey);
            }
        }

        public void RemoveAll()
        {
            _Dictionary.Value.Clear();
        }

        /// <summary>
        /// Get the length of the dictionary object (how many elements are contained within it)
        /// </summary>
        public int Length
        {
            get
            {
                return _Dictionary.Value.Count;
            }
        }
        public int Count()
        {
            return _Dictionary.Value.Count;
        }

        /// <summary>
        /// Checks to see if the DICT object has an element referenced by this key
        /// </summary>
        /// <param name="fKey">The keyname to use when searching for the element</param>
        /// <returns>True, if the key exists, false if the key does not exist.</returns>
        public bool Exists(string fKey)
        {

            return _Dictionary.Value.ContainsKey(fKey);
        }

        /// <summary>
        /// Checks to see if the DICT object has an element referenced by this key
        /// </summary>
        /// <param name="fKey">The integer key to use to index this object</param>
        /// <returns></returns>
        public bool Exists(int fKey)
        {

            return _Dictionary.Value.ContainsKey(fKey.ToString());
        }

        public string[] Keys()
        {
            return _Dictionary.Value.Keys.ToArray();
        }
        public string[] K()
        {
            return _Dictionary.Value.Keys.ToArray();

        }
        public void Extend(IDictionary fDict)
        {
            try
            {
                // The keys are copied to an array first so that writing into this object cannot
                // disturb enumeration of the source.
                foreach (string key in fDict.Keys.Cast<string>().ToArray())
                {
                    if (Exists(key))
                    {
                        // Both sides must be dictionaries to merge recursively; otherwise the
                        // incoming value replaces ours outright, so a dictionary can overwrite a
                        // scalar and vice versa.
                        if (IsDict(fDict[key]) && IsDict(this[key]))
                        {
                            ((iDict)this[key]).Extend((iDict)fDict[key]);
                        }
                        else
                        {
                            this[key] = fDict[key];
                        }
                    }
                    else
                    {
                        this[key] = fDict[key];
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are swallowed after logging, so a failure mid-loop leaves the keys merged
                // so far in place.
                Console.WriteLine("Error extending I_Dictionary.Value to DICT: " + e.ToString());
            }
        }
        public void Extend(iDict fDict)
        {
            foreach (string key in fDict.K())
            {
                if (Exists(key))
                {
                    if (IsDict(fDict[key]) && IsDict(this[key]))
                    {
                        // Unlike the IDictionary overload, exceptions here are not caught and
                        // propagate to the caller.
                        this[key].Extend(fDict[key]);
                    }
                    else
                    {
                        this[key] = fDict[key];
                    }
                }
                else
                {
                    this[key] = fDict[key];
                }
            }
        }
        /// <summary>
        /// Extend the passed DICT object with the details of this DICT object
        /// </summary>
        /// <param name="fDict">The object to extend with our details</param>
        public void ExtendTo(iDict fDict)
        {
            // Extend the passed object so that it is extended by us
            fDict.Extend(this);

        }

        /// <summary>
        /// Get the name of the first key in the DICT object.
        /// </summary>
        /// <returns>string, the key name of the first key in the DICT Object</returns>
        public string First()
        {
            string fKey = _Dictionary.Value.Keys.FirstOrDefault();
            // An empty dictionary gives "" rather than null.
            return fKey.OrDefault("");
        }
        public T FirstValue<T>()
        {
            return FromIndex<T>(0);
        }

        /// <summary>
        /// Retrieve the value of the Dictionary item by index rather than by key.
        /// </summary>
        /// <param name="index">integer, zero-based index of the DICT key-value pair</param>
        /// <returns>The element of type &lt;T&gt; requested.</returns>
        public T FromIndex<T>(int index)
        {
            string[] keys = K();
            // A negative index passes this check and throws IndexOutOfRangeException.
            if (keys.Length > index)
            {
                return this.Get<T>(keys[index]);
            }
            else
            {
                // Out-of-range indexes convert an empty string to T instead of throwing, mirroring
                // the indexer's missing-key behaviour.
                return "".To<T>();
            }
        }
        /// <summary>
        /// Returns the name of the last key in the object
        /// </summary>
        /// <returns></returns>
        public string Last()
        {
            string fKey = _Dictionary.Value.Keys.LastOrDefault();
            return fKey.OrDefault("");
        }
        /// <summary>
        /// Gets the Key from index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string Key(int index)
        {
            string[] keys = K();
            if (keys.Length > index)
            {
                return keys[index];
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Supplies a JSON representation of this dictionary but with readable formatting
        /// </summary>
        /// <returns></returns>
        public string ToFormattedJSON()
        {
            // Serialises then reparses so that indentation comes from JToken; the output content
            // is the same as ToJson.
            return Newtonsoft.Json.Linq.JToken.Parse(ToJson()).ToString(Newtonsoft.Json.Formatting.Indented);
        }
        /// <summary>
        /// Converts the DICT object to a JSON string object
        /// </summary>
        /// <returns></returns>
        public virtual string ToJson()
        {

            var item = ToJSONObject();
            return Newtonsoft.Json.JsonConvert.SerializeObject(item, JsonExtensions.SerializerSettings);
        }

        public dynamic ToJSONObject()
        {
            return ToJSONObject(this);
        }
        private static object ToJSONObject(DICT fDict)
        {
            // IsArray decides the JSON shape alone; keys are written in enumeration order and
            // their names are dropped.
            if (fDict.IsArray)
            {
                return ToJSONObject_JArray(fDict);
            }
            else
            {
                return ToJSONObject_JObject(fDict);
            }
        }
        private static Newtonsoft.Json.Linq.JObject ToJSONObject_JObject(DICT d)
        {

            var jsonObject = new Newtonsoft.Json.Linq.JObject();
            foreach (string key in d.K())
            {
                var item = d[key];
                var output = ToJSONObject_ItemHandler(item);
                // Values the item handler cannot map return null and are left out of the object
                // entirely, not written as JSON null.
                if (output != null)
                {
                    // found a match
                    try
                    {
                        jsonObject[key] = output;
                    }
                    catch
                    {
                    }
                }
            }

            return jsonObject;
        }

        /// <summary>
        /// Typically, the dictionary object is an object of type Dictionary&lt;string, object&gt;
        /// When the type of the dictionary object is an unspecified array object (e.g. [1, 2, 3]) then
        /// we convert the dictionary object into an array object for serialization.
        /// </summary>
        /// <date>05/29/2023</date>
        /// <param name="d"></param>
        /// <returns></returns>
        private static Newtonsoft.Json.Linq.JArray ToJSONObject_JArray(DICT d)
        {
            if (d.Count() > 0)
            {
                Newtonsoft.Json.Linq.JArray jsonArray = new Newtonsoft.Json.Linq.JArray();
                foreach (string key in d.K())
                {
                    var item = d[key];
                    // Unlike the object case, a null result is added, so an unmappable element
                    // becomes a JSON null and element positions are kept.
                    jsonArray.Add(ToJSONObject_ItemHandler(item));

                }
                return jsonArray;
            }
            // An empty array-flagged DICT still serialises as [] rather than {}.
            return Newtonsoft.Json.Linq.JArray.Parse("[]");
        }
        /// <summary>
        /// Converts an array object (which may just be a C# array of strings) to a JSON object
        /// </summary>
        /// <param name="D">An array of string values, or a more complicated array where the elements might be
        /// DICT objects, arrays, or otherwise complicated data structures</param>
        /// <returns>JArray object that can then be converted to JSON string values</returns>
        private static Newtonsoft.Json.Linq.JArray ToJSONObject_JArray(object[] D)
        {
            if (D.Length > 0)
            {
                Newtonsoft.Json.Linq.JArray jsonArray = new Newtonsoft.Json.Linq.JArray();

                foreach (var item in D)
                {
                    jsonArray.Add(ToJSONObject_ItemHandler(item));
                }
                return jsonArray;
            }
            return Newtonsoft.Json.Linq.JArray.Parse("[]");
        }

        /// <summary>
        /// Given an object item, determines if the item is a DICT (implements the iDict interface) or not.
        /// </summary>
        /// <param name="value">object, the element being assessed</param>
        /// <returns>bool, true if the element is a DICT.</returns>
        public static bool IsDict(dynamic value)
        {
            try
            {
                // Any value whose runtime type implements iDict counts; a null value throws here
                // and falls through to the cast below.
                var type = ((Type)value.GetType());
                return type.HasInterface(typeof(Selmelio.Core.iDict));
            }
            catch
            {
                // it wasn't a DICT object.

            }
            // Let's try to see if it's a derived object from a DICT object
            try
            {
                // The dynamic conversion succeeds only for iDict values, so this covers types the
                // interface check missed; null reaches line 453 and returns false.
                iDict d = value;
                if (d != null)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        private static object ToJSONObject_ItemHandler(object value)
        {
            // initial result should be null, which is a no-op
            if (value == null) return null;

                // Order matters: serialisable values and arrays are handled before DICT, lists and
                // dictionaries, and the generic array check in the default case must come after
                // the byte, int and double array cases.
                if (Converters.IsSerializable(value))
                {
                    return Newtonsoft.Json.Linq.JObject.FromObject(value);
                }

                if (Converters.IsSerializableArray(value))
                {
                    return Newtonsoft.Json.Linq.JArray.FromObject(value);
                }

                // Only the exact DICT type is matched here; subclasses go through the iDictable
                // check below.
                if (value.GetType() == typeof(DICT))
                {
                    return ((DICT)value).ToJSONObject();
                }

                if (Converters.HasInterface(value, "Selmelio.Core.iDictable"))
                {
                    return ((iDictable)value).ToDict().ToJSONObject();
                }
                if (value.IsList())
                {
                    return ((System.Collections.IList)value).ToDict().ToJSONObject();
                }
                if (value.IsDictionary())
                {
                    return ((System.Collections.IDictionary)value).ToDict().ToJSONObject();
                }

                var type = value.GetType();
                if (type.IsEnum)
                {
                    // Enums are written through ToValue rather than as their names.
                    return ((Enum)value).ToValue();
                }

                switch (type.FullName.ToLowerInvariant())
                {
                    case "system.datetime":
                        // Dates are written as text by DateFormatter, not in ISO form.
                        return DateFormatter((DateTime)value);
                    case "system.byte[]":
                        // Byte arrays are always written as an empty array; their content never
                        // reaches the JSON.
                        return new string[0] { };
                    case "system.dbnull":
                        // Database nulls become empty strings, matching how the indexer treats
                        // null.
                        return string.Empty;
                    case "system.exception":
                        return Newtonsoft.Json.Linq.JObject.FromObject(value);
                    case "system.int32[]":
                    case "system.double[]":
                        return Newtonsoft.Json.Linq.JArray.FromObject(value);
                    default:
                        if (type.FullName.ToLowerInvariant().EndsWith("[]") || type.FullName.ToLowerInvariant() == "system.array")
                        {
                            // encode the arrays - Important to do this check late because of the exceptions already handled above.
                            return ToJSONObject_JArray((object[])value);
                        }

                        if (type.FullName.ToLowerInvariant().StartsWith("system."))
                        {
                            // Remaining framework types, such as strings, numbers and booleans,
                            // are passed to JObject as raw values.
                            return value;
                        }
                        if (type.FullName.ToLowerInvariant().StartsWith("newtonsoft."))
                        {
                            return Newtonsoft.Json.Linq.JObject.FromObject(value);
                        }
                        break;
                }
                // Anything else, including unrecognised custom types, is dropped by returning
                // null.
                return null;
  
        }

        /// <summary>
        /// Get all of the values of the dictionary object, and return them as a string object
        /// in a vars format (e.g. "&id=###&format=datetime&...")
        /// </summary>
        /// <returns></returns>
        public string ToVars()
        {
            string vars = "";

            string value =null;
            foreach (string key in K())
            {
                // Values are inserted as they are, without URL encoding, so a value holding '&' or
                // '=' changes how the string splits.
                value = key + "=" + GetValue(key);
                vars = AddToList(vars, value, "&");
            }
            return vars;
        }

        /// <summary>
        /// This assembles the dictionary object into a where clause object so that we 
        /// can selectively pull objects out of a database.
        /// </summary>
        /// <param name="fField">The field of each element whose value is used as the ID to search with.</param>
        /// <returns></returns>
        public string ToClause(string fField)
        {
            string fList = string.Empty;
            foreach (string fKey in K())
            {
                // Each entry must itself be indexable by fField; the value is inserted without
                // quoting, giving e.g. "ID = 4 OR ID = 9" for two entries.
                fList = AddToList(fList, "ID = " + ((dynamic)_Dictionary.Value[fKey])[fField], " OR ");
            }
            return fList;
        }
        /// <summary>
        /// Create a where clause object based upon the ID field only.
        /// </summary>
        /// <returns></returns>
        public string ToClause()
        {
            string fList = string.Empty;
            foreach (string fKey in K())
            {
                // The keys themselves become the IDs, so keys {"3","8"} give "ID = 3 OR ID = 8";
                // an empty DICT gives an empty string.
                fList = AddToList(fList, "ID = " + fKey, " OR ");
            }
            return fList;
        }

        /// <summary>
        /// Push a additional object onto the "stack" which are just numerically ordered entries in the dictionary object.
        /// </summary>
        /// <param name="fValue"></param>
        public void Push(object fValue)
        {
            // The new key starts at the current count and advances past any key already in use,
            // so an existing entry is never overwritten. A null value
            // is stored as is, bypassing the indexer's empty-string rule.
            int fNext = Count();
            while (_Dictionary.Value.ContainsKey(fNext.ToString())) fNext++;
            _Dictionary.Value[fNext.ToString()] = fValue;
        }

        /// <summary>
        /// A utility function used to simplify the management of the serialization of the dictionary
        /// objects, so that we can create correct var objects with the appropriate delimiters.
        /// </summary>
        /// <param name="fList"></param>
        /// <param name="fVar"></param>
        /// <param name="fChar"></param>
        /// <returns></returns>
        private static string AddToList(string fList, string fVar, string fChar)
        {
            return fList.AddToList(fVar, fChar);

        }

        /// <summary>
        /// Copy the contents of this DICT object onto another object that implements the 
        /// iDict interface.
        /// </summary>
        /// <param name="dict">DICT to copy to. This should be an object that supports the iDict interface.</param>
        public void CopyTo(iDict dict)
        {
            foreach (string fKey in K())
            {
                // Values are assigned by reference, so nested DICTs end up shared between both
                // objects.
                dict[fKey] = this[fKey];
            }
        }


        /// <summary>
        /// Process the DateTime object into a string for encodeing into a JSON object
        /// </summary>
        /// <param name="fDate"></param>
        /// <returns></returns>
        private static string DateFormatter(DateTime fDate)
        {
            string fSuffix = " AM";
            int fHour = fDate.Hour;

            // Midnight exactly, with any seconds, prints as a date only: 2024-03-05 00:00 gives
            // "03/05/2024".
            if ((fDate.Hour > 0) | (fDate.Minute > 0))
            {
                if (fDate.Hour > 11)
                {
                    fSuffix = " PM";
                    // Hour 12 keeps 12 with PM, but hour 0 with minutes stays 0, so 00:30 prints
                    // "0:30:00 AM"; 13:05 prints "1:05:00 PM". The hour is never zero-padded.
                    if (fDate.Hour > 12)
                    {
                        fHour = (fDate.Hour - 12);
                    }
                }
                return (FormatNumberDigits(fDate.Month, 2) + "/" + FormatNumberDigits(fDate.Day, 2) + "/" + fDate.Year.ToString() + " " + fHour.ToString() + ":" + FormatNumberDigits(fDate.Minute, 2) + ":" + FormatNumberDigits(fDate.Second, 2) + fSuffix);
            }
            else
            {
                return (FormatNumberDigits(fDate.Month, 2) + "/" + FormatNumberDigits(fDate.Day, 2) + "/" + fDate.Year.ToString());
            }
        }


        /// <summary>
        /// A utility function to format a number with a fixed number of digits
        /// </summary>
        /// <param name="fVar"></param>
        /// <param name="fDigits"></param>
        /// <returns></returns>
        private static string FormatNumberDigits(int fVar, int fDigits)
        {
            return fVar.FormatDigits(fDigits);

        }


        // ===================================================================
        // ===================================================================
        // Constructors for a new dictionary object
        /// <summary>
        /// Converts a JSON object string into a dictionary object
        /// </summary>
        /// <param name="fData"></param>
        private static Dictionary<string, object> FromJSON(string fData)
        {
            if (fData == null)
            {
                return new Dictionary<string, object>();
            }

            if (fData.IsEmpty())
            {
                return new Dictionary<string, object>();
            }

            try
            {
                // Nested objects and arrays arrive as JObject and JArray and are converted in
                // place below; the keys are copied first because the dictionary is written while
                // being iterated.
                var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(fData);
                if (dict != null)
                {
                    var keys = new List<string>();
                    foreach (var item in dict.Keys.ToArray())
                    {
                        keys.Add(item);
                    }
                    foreach (var key in keys)
                    {
                        var item = dict[key];
                        dict[key] = DICT.FromJSON_ItemHandler(item);
                    }
                    return dict;
                }
            }
            catch (Exception e)
            {
                // Parse errors are discarded and an empty dictionary is returned.
                e.ToString();
            }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Converts a JSON array string into a dictionary object keyed by the element index
        /// </summary>
        /// <param name="fData"></param>
        private static Dictionary<string, object> FromJSONArray(string fData)
        {
            try
            {
                var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<object>>(fData);
                if (list != null)
                {
                    int index = 0;
                    var dict = new Dictionary<string, object>();
                    foreach (var item in list)
                    {
                        dict[index.ToString()] = DICT.FromJSON_ItemHandler(item);
                        index++;
                    }
                    return dict;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Handle conversion from json to dictionary values
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object FromJSON_ItemHandler(dynamic value)
        {
            if (value == null)
            {
                return "";
            }
            string type = value.GetType().ToString();
            switch (type)
            {
                case "Newtonsoft.Json.Linq.JObject":
                    return DICT.FromJSON_Processor_JObject(value);
                case "Newtonsoft.Json.Linq.JArray":
                    return DICT.FromJSON_Processor_JArray(value);
                case "Newtonsoft.Json.Linq.JValue":
                    // JValue is unwrapped to its underlying CLR value, then converted again so
                    // numbers are normalised below.
                    return DICT.FromJSON_ItemHandler(value.Value);
                case "System.UInt64":
                case "System.ULong":
                case "System.Int64":
                case "System.Long":
                    // JSON integers arrive as Int64 and are narrowed through ToInteger only when
                    // they fit the Int32 range; wider values are kept as they are.
                    decimal fNumber = Convert.ToDecimal((object)value);
                    if (fNumber >= int.MinValue && fNumber <= int.MaxValue)
                    {
                        return Converters.ToInteger(value);
                    }
                    return value;
                case "System.Float":
                case "System.Double":
                case "System.Decimal":
                    return Converters.ToDouble(value);

                default:

                    return value;
            }
        }

        /// <summary>
        /// Convert the dictionary object values that might be subsets of arrays into their own
        /// dictionary objects
        /// </summary>
        /// <param name="fDict"></param>
        private static void FromJSON_Processor_DICT(DICT fDict)
        {
            foreach (string key in fDict.K())
            {
                var item = fDict[key];
                fDict[key] = FromJSON_ItemHandler(item);
            }
        }

        private static DICT FromJSON_Processor_JObject(Newtonsoft.Json.Linq.JObject jobject)
        {
            var dict = new DICT();
            foreach (var jsonObject in jobject)
            {
                dict[jsonObject.Key] = FromJSON_ItemHandler(jsonObject.Value);
            }
            // The values were already converted while they were added, so this second pass only
            // affects values that the first conversion left as JSON tokens.
            FromJSON_Processor_DICT(dict);

            return dict;
        }

        private static object FromJSON_Processor_JArray(Newtonsoft.Json.Linq.JArray fSource)
        {
            var dict = new DICT();
            int index = -1;
            foreach (var jsonObject in fSource)
            {
                index += 1;
                string key = index.ToString();
                dict[key] = FromJSON_ItemHandler(jsonObject);
            }
            FromJSON_Processor_DICT(dict);

            // index stays -1 only when the source array had no elements, which yields an empty
            // string array.
            if (index > -1)
            {
                // Nested JSON arrays become typed CLR arrays, not DICTs, so they reach
                // ToJSONObject through the array branches.
                return FromJson_DictToArray(dict);
            }
            else
            {
                return new String[] { };
            }


        }
         
        private static object FromJson_DictToArray(DICT dict)
        {
            // The element type is taken from the first element only; a mixed array such as ["a",
            // 1] fails the typed copy and falls back to object[] in the catch.
            object item = dict[dict.First()];
            var type = item.GetType().ToString();

            try
            {
                switch (type)
                {
                    case "System.String":
                        return ToArray<string>(dict);
                    case "System.UInt64":
                    case "System.ULong":
                    case "System.Int64":
                    case "System.Int32":
                    case "System.Long":
                    case "System.Integer":
                        // In-range elements are Int32, so this case yields int[]; wider values
                        // fail the typed copy and fall back to object[].
                        return ToArray<int>(dict);
                    case "Selmelio.Core.DICT":
                        return ToArray<DICT>(dict);
                    default:
                        return ToArray<object>(dict);
                }
            }
            catch
            {
                return ToArray<object>(dict);
            }

        }
        /// <summary>
        /// Typically this kind of operation should use a type converter; but in this case, we are trying to convert a JSON string
        /// into a DICT object, and there isn't an intermediate primitive type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fStack"></param>
        /// <returns></returns>
        private static T[] ToArray<T>(DICT fStack)
        {
            List<T> fList = new List<T>();
            // The foreach casts each element to T and throws on a mismatch, which
            // FromJson_DictToArray relies on to fall back.
            foreach (T value in fStack)
            {
                fList.Add(value);
            }
            return fList.ToArray();
        }
        /// <summary>
        /// This is here primarily to unify interfaces with different versions of utilities built by other providers.
        /// </summary>
        /// <returns></returns>
        public virtual DICT ToDict()
        {
            return this;
        }

        /// <summary>
        /// ID is a special accessor method that is used to access elements in the "SM" database.  This version of implementation
        /// links the ID property of the object to the id key element.   In the actual database, ID and id are actually the same column.
        /// </summary>
        /// <date>02/08/2016</date>
        public virtual int Id
        {
            get
            {
                // Reads the "id" key, which matches "ID" in case-insensitive dictionaries; a
                // missing key is "" and converts through ToInteger.
                return Converters.ToInteger(this["id"]);
            }
            set
            {
                this["id"] = value;
            }

        }

        /// <summary>
        /// The spid is a main member of all SPID backup lists. This is an exposed accessor that operates on the
        /// lowercase spid key element.
        /// </summary>
        public virtual string Spid
        {
            get
            {
                return Converters.ToString(this["spid"]);
            }
            set
            {
                this["spid"] = value;
            }
        }

        /// <summary>
        /// The action is a mandatory element in the spidaction list. This is an exposed accessor that
        /// operates on the lowercase "action" key element.
        /// </summary>
        public virtual string Action
        {
            get
            {
                return Converters.ToString(this["action"]);
            }
            set
            {
                this["action"] = value;
            }
        }

        /// <summary>
        /// The spidid is an integer object that references the origin spid that this particular spid/action
        /// is associated with.  This is an exposed accessor that operates on the lowercase "spidid"
        /// key element.
        /// </summary>
        public virtual int SpidId
        {
            get
            {
                return Converters.ToInteger(this["spidid"]);
            }
            set
            {
                this["spidid"] = value;
            }
        }
        public System.Collections.Generic.Dictionary<string, string> ToDictionary()
        {
            var result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string key in K())
            {
                // Keys are lower-cased and every value converted to string; keys that differ only
                // by case collapse into one entry, the later value winning.
                result[key.ToLowerInvariant()] = this.Get<string>(key);
            }
            return result;
        }
    }
}

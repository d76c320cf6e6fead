/*
 * Converts dictionaries, lists, enums and other values into DICT structures, and back into string
 * maps, query-string pairs and placeholder text. Dictify is the shared entry point: the ToDict
 * overloads call it for each entry or element, so nested collections are converted recursively.
 * The dynamic-typed ToDict switches on the runtime type name, and anything it does not recognise
 * falls back to an empty DICT after a console message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Selmelio.Database;

namespace Selmelio.Core
{
    public static class DICTExtensions
    {
        public static DICT ToDict(this IDictionary dict) {
            DICT returnDict = new DICT();
            foreach (dynamic key in dict.Keys) {
                string item = Converters.ToString(key);
                // Keys whose string form is empty are dropped, and an entry whose value fails to
                // convert is left out silently instead of aborting the whole conversion.
                if (!item.IsEmpty()) {
                    try {
                        returnDict[item] = Dictify(dict[key]);
                    }
                    catch {}
                }
            }
            return returnDict;
        }
        public static object Dictify(dynamic value)
        {
            // Order matters: a type implementing iDictable uses its own ToDict even if it is also
            // a list or dictionary, and enums become their ToValue form.
            if (Converters.HasInterface(value, "Selmelio.Core.iDictable")) return ((iDictable)value).ToDict();
            // The dynamic argument makes the call bind at runtime against the value's actual type,
            // not against the object-typed overload alone.
            if (GenericCollectionExtensions.IsList(value)) return ToDict(value);
            if (GenericCollectionExtensions.IsDictionary(value)) return ToDict(value);
            if (value is Enum) return StringExtensions.ToValue((Enum)value);
            return value;
        }
        public static DICT ToDict(dynamic value)
        {
            Type type = value.GetType();
            switch (type.FullName) {
                case "Selmelio.Core.DICT": {
                    // The same instance is returned, not a copy.
                    return value;
                }
                case "Selmelio.Core.DICT[]": {
                    DICT d = new DICT(true);
                    foreach (DICT o in value) d.Push(o);
                    return d;
                }
                case "System.String": {
                    return new DICT((string)value);
                }
                case "System.String[]": {
                    return new DICT();
                }
                default: {
                    Console.WriteLine("Converters.ToDict(): No ToDict() converter is configured for type: " + type.FullName);
                    return new DICT();
                }
            }
        }
        /// <summary>
        /// Existing keys in the target are overwritten; if a conversion throws, keys copied before
        /// it remain and the rest are skipped.
        /// </summary>
        public static void Extend(this IDictionary<string, string> dict, DICT from)
        {
            try {
                foreach (var key in from.K()) {
                    dict[key] = Converters.ToString(from[key]);
                }
			}
			catch(Exception e) {
                Console.WriteLine("Error occured during Extend: " + e.ToString());
			}
        }
        public static DICT ToDict(this IList list)
        {
            DICT dict = new DICT(true);
            foreach (dynamic s in list) dict.Push(Dictify(s));
            return dict;
        }
        public static DICT[] ToDictArray(dynamic value) {       
            System.Collections.Generic.List<DICT> result = new System.Collections.Generic.List<DICT>();    

          // Only a DICT is enumerated, and each element must cast to DICT; any other input yields
          // an empty array.
          if (value.GetType().FullName == "Selmelio.Core.DICT") { 
            foreach (DICT d in value) result.Add(d); 
          } 
          else { 
            return result.ToArray(); 
          }                
          return result.ToArray();        
        }
        public static void Extend(this DICT dict, DatabaseTableRecord record)
        {
            // The record must be a Record, or the cast throws.
            dict.Extend((IDictionary)((Record)record).Data);
        }
        public static string PopulatePlaceholders(this string data, iDict dict)
        {
            // Keys are substituted in order, so a later substitution also sees text inserted by
            // earlier ones.
            foreach (string k in dict.K()) {
                data = data.PopulatePlaceholder(k, Converters.ToString(dict[k]));
            }
            return data;
        }
        public static DICT VarsToDict(this string fData)
        {
            // For example "?a=1&b" gives a = "1" and b = "", and "a=1=2" keeps only "1"; a
            // repeated name keeps its last value.
            if (fData.Left(1) == "?") fData = fData.Right(fData.Length - 1);
            var strs = fData.Split('&');
            DICT d = new DICT();
            string[] s = new string[] { };
            string v = string.Empty;
            foreach (string str in strs) {
                s = str.Split('=');
                if (s.Length != 0) {
                    if (s.Length > 1) {
                        v = s[1];
                    }
                    else v = string.Empty;
                    d[s[0]] = v;
                }
            }
            return d;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// SitepageItemData base class. Do not edit.
    /// </summary>
	public abstract class OfItemData<T> : OfItemModel<T>, iSerializable where T : OfItem
    {
        /// <summary>
        /// Returns true if the class should use limited JsonProperty items to serialize the record.
        /// Override this and return false if you want to allow all actual public fields and properties to be serialized and deserialized.
        /// If you do not include the JsonProperty attributes you need to add support for ToCreate and ToUpdate by hand.
        /// </summary>
        public virtual bool IsJsonPropertyEnabled() { return true; }

        private IEnumerable<KeyValuePair<string, System.Reflection.PropertyInfo>> GetProperties()
        {
            if (IsJsonPropertyEnabled())
            {
                return GetType().StringablePublicProperties().Where(p =>
                {
                    return p.Value.IsDefined(typeof(JsonPropertyAttribute));
                });
            }
            else
            {
                return GetType().StringablePublicProperties().Where(p =>
                {
                    return !p.Value.IsDefined(typeof(JsonIgnoreAttribute));
                });
            }
        }

        /// <summary>
        /// Converts an item to save as a database row.
        /// </summary>
        public override Dictionary<string, string> ToCreate()
        {
            if (IsJsonPropertyEnabled())
            {
                return ToCreate_Original();
            }
            else
            {
                return ToCreate_New();
            }
        }
        private Dictionary<string, string> ToCreate_New()
        {
            var ret = new Dictionary<string, string>();

            foreach (var pi in GetProperties())
            {
                var jp = pi.Value.GetCustomAttribute<JsonPropertyAttribute>();
                string propertyName = jp?.PropertyName;
                if(propertyName.IsEmpty())
                {
                    propertyName = pi.Key.ToLower();
                }
                string s = pi.Value.GetDatabaseValue(this);
                if (!s.IsEmpty())
                    ret[propertyName] = s;
            }

            foreach (var val in this.GetMergedProperties())
                ret[val.Key] = val.Value;

            return ret;
        }
        private Dictionary<string, string> ToCreate_Original()
        {
            var ret = new Dictionary<string, string>();

            foreach (var pi in GetType().StringablePublicProperties().Where(p => p.Value.IsDefined(typeof(JsonPropertyAttribute))))
            {
                var jp = pi.Value.GetCustomAttribute<JsonPropertyAttribute>();
                string jpn = jp.PropertyName;
                string s = pi.Value.GetDatabaseValue(this);
                if (!s.IsEmpty())
                    ret[jpn] = s;
            }
            foreach (var val in this.GetMergedProperties())
                ret[val.Key] = val.Value;

            if (base.CustomFields != null)
            {
                foreach (var val in base.CustomFields)
                {
                    if (!ret.ContainsKey(val.Key))
                    {
                        ret[val.Key] = val.Value;
                    }
                }
            }
            return ret;
        }
        public Dictionary<string, string> ToUpdate(T item, bool isEmptyOnly)
        {
            if (IsJsonPropertyEnabled())
            {
                return ToUpdate_Original(item, isEmptyOnly);
            }
            else
            {
                return ToUpdate_New(item, isEmptyOnly);
            }
        }
        private Dictionary<string, string> ToUpdate_New(T item, bool isEmptyOnly)
        {
            var itemProps = typeof(T).StringablePublicProperties();

            Dictionary<string, string> ret = new Dictionary<string, string>();

            foreach (var pi in GetProperties())
            {
                var jp = pi.Value.GetCustomAttribute<JsonPropertyAttribute>();
                string jn = jp?.PropertyName;
                if (jn.IsEmpty())
                {
                    jn = pi.Key.ToLower();
                }
                var v = pi.Value.GetValue(this).ToNullableString();
                if (v != null)
                {
                    v = pi.Value.GetDatabaseValue(this);
                    if (itemProps.TryGetValue(pi.Value.Name.ToLower(), out var ipi))
                    {
                        var s = ipi.GetDatabaseValue(item);
                        if (isEmptyOnly)
                        {
                            if (s.IsEmpty())
                            {
                                ret[jn] = v;
                            }
                        }
                        else
                        {
                            if (!v.Equals(s))
                            {
                                ret[jn] = v;
                            }
                        }
                    }
                    else
                    {
                        var s = item.Data.Get(jn);
                        if (s != v)
                        {
                            ret[jn] = v;
                        }
                    }
                }
            }

            foreach (var val in this.GetMergedProperties())
            {
                var s = item.Data.Get(val.Key);
                if (s != val.Value)
                {
                    ret[val.Key] = val.Value;
                }
            }


            if (base.CustomFields != null)
            {
                foreach (var val in base.CustomFields)
                {
                    // If a field was not added above then we overwrite it otherwise the above take precedence.
                    if (isEmptyOnly)
                    {
                        if (!ret.ContainsKey(val.Key) && item.Data.Get(val.Key).IsEmpty())
                        {
                            ret[val.Key] = val.Value;
                        }
                    }
                    else
                    {
                        if (!ret.ContainsKey(val.Key) && item.Data.Get(val.Key) != val.Value)
                        {
                            ret[val.Key] = val.Value;
                        }
                    }
                }
            }

            return ret;
        }
        private Dictionary<string, string> ToUpdate_Original(T item, bool isEmptyOnly)
        {
            var itemProps = typeof(T).StringablePublicProperties();

            Dictionary<string, string> ret = new Dictionary<string, string>();

            foreach (var pi in GetType().StringablePublicProperties().Where(p => p.Value.IsDefined(typeof(JsonPropertyAttribute))))
            {
                var jp = pi.Value.GetCustomAttribute<JsonPropertyAttribute>();
                string jn = jp.PropertyName;
                var v = pi.Value.GetValue(this).ToNullableString();
                if (v != null)
                {
                    v = pi.Value.GetDatabaseValue(this);
                    if (itemProps.TryGetValue(pi.Value.Name.ToLower(), out var ipi))
                    {
                        var s = ipi.GetDatabaseValue(item);
                        if (isEmptyOnly)
                        {
                            if (s.IsEmpty())
                            {
                                ret[jn] = v;
                            }
                        }
                        else
                        {
                            if (!v.Equals(s))
                            {
                                ret[jn] = v;
                            }
                        }
                    }
                    else
                    {
                        var s = item.Data.Get(jn);
                        if (s != v)
                        {
                            ret[jn] = v;
                        }
                    }
                }
            }

            foreach (var val in this.GetMergedProperties())
            {
                var s = item.Data.Get(val.Key);
                if (s != val.Value)
                {
                    ret[val.Key] = val.Value;
                }
            }


            if (base.CustomFields != null)
            {
                foreach (var val in base.CustomFields)
                {
                    // If a field was not added above then we overwrite it otherwise the above take precedence.
                    if (isEmptyOnly)
                    {
                        if (!ret.ContainsKey(val.Key) && item.Data.Get(val.Key).IsEmpty())
                        {
                            ret[val.Key] = val.Value;
                        }
                    }
                    else
                    {
                        if (!ret.ContainsKey(val.Key) && item.Data.Get(val.Key) != val.Value)
                        {
                            ret[val.Key] = val.Value;
                        }
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Convers an item save to the database as an updated row.
        /// </summary>
        public override Dictionary<string, string> ToUpdate(T item) { return ToUpdate(item, false); }

        public string ToJson() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
    } 

    /// <summary>
    /// Sitepage base class. Do not edit.
    /// </summary>
    public abstract class OfItemModel<T> : Selmelio.Database.Collections.OfItemModel<T> where T : OfItem
    {
    } 
}

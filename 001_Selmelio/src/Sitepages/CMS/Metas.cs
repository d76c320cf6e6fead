/*
 * Collection of Meta entries stored under the "meta" type, with lookup by key and an
 * insert-or-update operation.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Sitepages.CMS
{
    public class Metas : OfItems<Meta>
    {
        public Metas(iWebsite application) : base(application, "meta")
        {
        }

        public override Meta CreateInstance(DatastoreItem datastoreItem)
        {
            return new Meta(datastoreItem);
        }



        public Meta Get(string key)
        {
            // Linear scan over all loaded entries that returns the first match, or null if none
            // matches.
            return this.All.Values.FirstOrDefault(m => m.Key.IsSameAs(key));
        }


        /// <summary>
        /// If an entry already exists, its body is overwritten in place and no new item is created;
        /// otherwise a new item is created with name set to the key and body set to the value.
        /// </summary>
        public Meta Add(string key, string value)
        {
            var existing = this.Get(key);
            if(existing != null)
            {
                existing.Value = value;

                return existing;
            }

            var data = new Dictionary<string, string>();

            data["name"] = key;

            data["body"] = value;
            
            return this.Create(data);
        }
    }

}

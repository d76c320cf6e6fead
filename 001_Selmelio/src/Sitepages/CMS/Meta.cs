/*
 * Presents a datastore item as a key/value entry: the key is the item's name in lowercase, and the
 * value is its "body" data field, written back through the datastore item on assignment.
 */
using Microsoft.Data.SqlClient;
using System;

namespace Selmelio.Sitepages.CMS
{
    public class Meta : OfItem
    {
        public Meta(DatastoreItem item) : base(item)
        {
        }


        public string Key
        {
            get
            {
                // ToLower without arguments uses the current culture's casing rules.
                return this.Name.ToLower();
            }
        }

        public string Value 
        {
            get
            {
                return this.Data.Get("body");
            }
            set
            {
                this.DatastoreItem.Update("body", value);
            }
        }


        public const string Spid = "meta";
    }

}

/*
 * Specializes the base datastore as a label kind, overriding item retrieval and the label flag
 * while the constructor passes the website and record to the base unchanged.
 */
using Selmelio.Sitepages;
using Selmelio.Sitepages.CMS;
using Selmelio.Database;

namespace Selmelio.Sitepages.CMS
{
    public class DatastoreLabel : Datastore
    {
        public DatastoreLabel(iWebsite website, Selmelio.Database.Record item) : base(website, item)
        {
        }

        public override DatastoreItems ItemsGetter()
        {
            // Each call builds a fresh label item collection bound to this datastore.
            return new DatastoreLabelItems(this);
        }

        /// <summary>
        /// Always true here.
        /// </summary>
        public override bool IsLabel
        {
            get
            {
                return true;
            }
        }
    }
}

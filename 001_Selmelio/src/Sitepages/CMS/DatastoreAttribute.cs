/*
 * Class attribute naming the spids a datastore class covers and whether it is the default.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS 
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DatastoreAttribute : Attribute
    {
        public DatastoreAttribute(string spidList) {
            // After Strip(" "), the list is split on commas, giving one entry per comma-separated
            // spid.
            Spids = spidList.Strip(" ").Split(',').ToList();
        }

        public DatastoreAttribute(string spidList, bool isDefault)
        {
            Spids = spidList.Strip(" ").Split(',').ToList();
            IsDefault = isDefault;
        }

        public List<string> Spids { get; }
        public bool IsDefault { get; }
    }
}

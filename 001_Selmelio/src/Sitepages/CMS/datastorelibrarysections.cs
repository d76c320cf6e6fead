/*
 * Keeps a list of library-section models as JSON in one data column of a datastore, the column
 * being picked by the Types value. The list is deserialized lazily into a cache. Add, Remove and
 * SetListOrder change that cached list in place and then write the whole list back through Save.
 * Sections are matched by their Module and Section pair.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Selmelio.Module.Pages3;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS {
    public class DatastoreLibrarySections {

        public const string ForItemsKey = "librarysections";
        public const string ForBasePageKey = "basepagelibrarysections";

        public enum Types {
            ForItems,
            ForBasePage
        }

        public DatastoreLibrarySections(Datastore datastore, Types type) {
            // The cache runs AllGetter only on first access, after the constructor has set
            // Datastore and DataColumn.
            _All =      new Cached<List<LibrarySection.Model>>(AllGetter);
            Datastore = datastore;

            // There is no default branch, so any other enum value leaves DataColumn null.
            switch (type) {
                case Types.ForItems:

                    DataColumn = ForItemsKey;

                    break;
                case Types.ForBasePage:

                    DataColumn = ForBasePageKey;

                    break;
            }
        }

        private Datastore   Datastore { get; }
        private string      DataColumn { get; }

        Cached<List<LibrarySection.Model>> _All { get; }
        public List<LibrarySection.Model> All => _All.Value;

        private List<LibrarySection.Model> AllGetter() {

            var data = Datastore.Data.Get (DataColumn);

            // Text without a "[" is treated as an empty list without trying to parse it.
            if (data.IsEmpty() || !data.Contains ("[")) {
                return new List<LibrarySection.Model>();
            }

            try {
                return JsonConvert.DeserializeObject<List<LibrarySection.Model>>(data);
            } catch {
                ConsoleLogger.Important (Datastore.WEBSITE, GetType(), "Error deserializing librarysections. spid=" + Datastore.Spid + ", data=" + data);
                return new List<LibrarySection.Model>();
            }

        }

        /// <summary>
        /// Does not check for duplicates; call Contains first if a section must appear once.
        /// </summary>
        public void Add(LibrarySection section) {
            All.Add (section.ToModel());
            Save();
        }

        public void Remove(LibrarySection section) {

            // Snapshots the matches with ToArray so the list is not changed while being
            // enumerated; every duplicate of the pair is removed.
            foreach (var m in All.Where (m => m.Module == section.Module && m.Section == section.Section).ToArray()) {
                All.Remove (m);
            }

            Save();

        }

        public bool Contains(LibrarySection section) {

            return All.Any (m => m.Module == section.Module && m.Section == section.Section);

        }

        public void Save() {
            Datastore.Update (DataColumn, JsonConvert.SerializeObject (All));
        }

        /// <summary>
        /// When the item is not in the list, nothing changes and nothing is saved; a null or
        /// unmatched before is passed on as null.
        /// </summary>
        public void SetListOrder(LibrarySection item, LibrarySection before) {

            var self =        All.FirstOrDefault (m => m.Module == item.Module && m.Section == item.Section);

            if (self == null) {
                return;
            }

            LibrarySection.Model beforeSelf = null;
            if (before != null) {
                beforeSelf =  All.FirstOrDefault (m => m.Module == before.Module && m.Section == before.Section);
            }

            All.SetListOrder (self, beforeSelf);
            Save();

        }


    }
}

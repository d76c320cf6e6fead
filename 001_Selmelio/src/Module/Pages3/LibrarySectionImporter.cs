/*
 * Turns one page-section description, held as a DICT, into a stored library section record. The
 * constructor only keeps the API and the data. The public properties read fields from that DICT on
 * demand, and the selector and the variables, css, item and items dictionaries are worked out once
 * and cached in the private fields. Import flattens those values into a string map and makes sure
 * the section's datastore exists. It then either creates the section or writes only the fields
 * that differ from the stored record, and finally moves sections listed under upgradeFrom onto
 * this module.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio;

namespace Selmelio.Module.Pages3
{
    public class LibrarySectionImporter
    {
        /// <summary>
        /// Caches for the lazily derived properties below. Null means the value has not been
        /// computed yet, and once set it is kept for the life of the importer.
        /// </summary>
        private string? _Selector;
        private DICT? _Variables;
        private DICT? _CSS;
        private DICT? _Item;
        private DICT? _Items;

        private API API { get; }
        private iWebsite WEBSITE => API.WEBSITE;
        private DICT Data { get; }

        public LibrarySectionImporter(API api, DICT data)
        {
            API = api;
            Data = data;
            // The logger is only created the first time Logger is read, not here.
            _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
        }

        public string Module => Data.Get<string>("module");
        public string Section => Data.Get<string>("section");
        public string Name => Data.Get<string>("name");
        public string Spid => Data.Get<string>("spid");
        public int SpidId => Data.Get<int>("spidid");
        public string Description => Data.Get<string>("description");
        public bool IsSearchable => Data.Get<bool>("isSearchable");
        public List<string> UpgradeFromModules => Data.Get<string[]>("upgradeFrom").ToList();
        /// <summary>
        /// Pageable defaults to true: with no pageable key the first test succeeds and the stored
        /// value is never read.
        /// </summary>
        public bool IsPageable => Data.Exists("pageable") == false || Data.Get<bool>("pageable");
        /// <summary>
        /// UsesPageSpidId is the opposite case and defaults to false when the key is absent.
        /// </summary>
        public bool UsesPageSpidId => Data.Exists("usesPageSpidId") && Data.Get<bool>("usesPageSpidId");

        public string Selector {
            get {
                if (_Selector == null) {
                    if (Data.Exists("selector")) {
                        _Selector = Data.Get<string>("selector");
                    } else {
                        // Fallback selector built from the name when the data has no selector, so
                        // a section named hero gets section.hero.
                        _Selector = "section." + Name ;
                    }
                }
                return _Selector;
            }
        }

        public DICT Variables {
            get {
                if (_Variables == null) {
                    if (Data.Exists("variables")) {
                        // If the variables value cannot be read as a DICT, the error is added to
                        // the website's exceptions and logged, and an empty DICT is used so the
                        // import can go on.
                        try {
                            _Variables = Data["variables"];
                        } catch (Exception ex) {
                            WEBSITE.Exceptions.Add(ex);
                            Logger.Important("Warning: Problem importing variables for " + Module + "/" + Section, ex);
                            _Variables = new DICT();
                        }
                    } else {
                        _Variables = new DICT();
                    }
                }
                return _Variables;
            }
        }

        public DICT CSS {
            get {
                if (_CSS == null) {
                    if (Data.Exists("css")) {
                        try {
                            _CSS = Data["css"];
                        } catch (Exception ex) {
                            WEBSITE.Exceptions.Add(ex);
                            Logger.Important("Warning: Problem importing css for " + Module + "/" + Section, ex);
                            _CSS = new DICT();
                        }
                    } else {
                        _CSS = new DICT();
                    }
                }
                return _CSS;
            }
        }

        public DICT Item {
            get {
                if (_Item == null) {
                    if (Data.Exists("item")) {
                        try {
                            // Unlike variables and css, a failure here is only logged and is not
                            // added to the website's exception list.
                            _Item = Data["item"];
                        } catch (Exception ex) {
                            Logger.Important("Warning: Problem importing item for " + Module + "/" + Section, ex);
                            _Item = new DICT();
                        }
                    } else {
                        _Item = new DICT();
                    }
                }
                return _Item;
            }
        }

        public DICT Items {
            get {
                if (_Items == null) {
                    if (Data.Exists("items")) {
                        try {
                            _Items = Data["items"];
                        } catch (Exception ex) {
                            Logger.Important("Warning: Problem importing items for " + Module + "/" + Section, ex);
                            _Items = new DICT();
                        }
                    } else {
                        _Items = new DICT();
                    }
                }
                return _Items;
            }
        }

        public LibrarySection? Import()
        {
            // Every field is stored as a string, so ints and bools are converted here. Booleans
            // become 0 or 1 through ToInteger; for example, a missing pageable key gives "1".
            var data = new Dictionary<string, string?>();
            data["active"] = "1";
            data["name"] = Name;
            data["selector"] = Selector;
            data["variables"] = Variables.ToJson();
            // Item and items are passed through ToDict before serialising, while variables is
            // serialised as it stands.
            data["item"] = Item.ToDict().ToJson();
            data["items"] = Items.ToDict().ToJson();
            data["displayinbuilder"] = Data.Get<int>("displayInBuilder").ToString();
            data["displayname"] = Data.Get<string>("displayName");
            data["spid"] = Spid;
            data["spidid"] = SpidId.ToString();
            data["allowspacingoverride"] = Data.Get<int>("allowSpacingOverride").ToString();
            data["allowstyleoverride"] = Data.Get<int>("allowStyleOverride").ToString();
            data["onetoonelink"] = Data.Get<int>("oneToOneLink").ToString();
            data["pageable"] = IsPageable.ToInteger().ToString();
            data["usespagespidid"] = UsesPageSpidId.ToInteger().ToString();
            data["nobackground"] = Data.Get<int>("nobackground").ToString();
            data["backgroundimage"] = Data.Get<string>("backgroundimage");
            data["backgroundcolor"] = Data.Get<string>("backgroundcolor");
            data["foregroundcolor"] = Data.Get<int>("foregroundcolor").ToString();
            data["topspacing"] = Data.Get<int>("topspacing").ToString();
            data["bottomspacing"] = Data.Get<int>("bottomspacing").ToString();
            data["bordertop"] = Data.Get<int>("bordertop").ToString();
            data["borderbottom"] = Data.Get<int>("borderbottom").ToString();
            data["issearchable"] = IsSearchable.ToInteger().ToString();
            // The icon key is set only when the module folder holds sections/<name>/icon.png. When
            // the file is absent the key stays out of the map, so an existing record keeps its
            // stored icon.
            var iconUrl = DetectIcon();
            if (iconUrl.IsEmpty() == false) {
                data["icon"] = iconUrl;
            }
            // The datastore named by spid is ensured before the section is created or updated.
            AutoCreateDatastoreIfNecessary();
            // Sections are matched by module and section key, not by name.
            var section = API.LibrarySections.Find(Module, Section);
            if (section == null) {
                Logger.Important("Creating Section: " + Module + "/" + Name);
                // Module and section are written only on creation, because an existing record
                // already carries them.
                data["module"] = Module;
                data["section"] = Section;
                section = API.LibrarySections.Create(data);
            } else {
                // The keys are copied to an array first because entries are removed from the map
                // inside the loop. Any field whose new value equals the stored one is dropped, so
                // the update carries only changed fields and is skipped entirely when nothing
                // differs.
                foreach (var key in data.Keys.ToArray()) {
                    if (data.Get(key) == section.Data.Get(key)) {
                        data.Remove(key);
                    }
                }
                if (data.Count > 0) {
                    section.DatastoreItem.Update(data);
                }
            }
            // Only the upgrade step is guarded. If it throws, the error is recorded and logged and
            // null is returned, even though the section was already created or updated above.
            try {
                UpgradeModules();
                return section;
            } catch (Exception ex) {
                WEBSITE.Exceptions.Add(ex);
                Logger.Important("Error importing LibrarySection", ex);
            }
            return null;
        }

        string DetectIcon()
        {
            // The path uses the section's name, not its section key.
            var iconUrl = Config.ModuleFolder(Module) + "/sections/" + this.Name + "/icon.png";
            if (API.WEBSITE.RESOURCES.ResourceExists(iconUrl) == false) {
                return string.Empty;
            }
            return iconUrl;
        }

        private void AutoCreateDatastoreIfNecessary()
        {
            // An empty spid means there is no datastore to create, so nothing happens.
            if (Spid.IsEmpty()) {
                return;
            }
            WEBSITE.Datastores.GetOrCreate(Spid);
        }

        private void UpgradeModules()
        {
            // Each non-empty upgradeFrom entry moves this section key from that module to the
            // current one. UpgradeFromModules re-reads upgradeFrom from the data each time it is
            // used.
            foreach (var upgradeFrom in UpgradeFromModules) {
                if (upgradeFrom.IsEmpty()) {
                    continue;
                }
                Logger.Important($"Upgrading Library Container: section={Section}, from={upgradeFrom}, to={Module}");
                API.LibrarySections.Upgrade(upgradeFrom, Section, Module);
            }
        }

        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;
    }
}

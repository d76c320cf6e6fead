using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The container library (datastore "container-library"): every kind of section that pages
    /// can hold, found by module and section name.
    /// </summary>
    public class LibrarySections : OfItems<LibrarySection>
    {
        public LibrarySections(API api) : base(api.WEBSITE, LibrarySection.Spid)
        {
            API = api;
            ByKey = Lookups.CreateGroup(s => ToKey(s.Module, s.Section));
            _PageLayoutEditorDetails = new Cached<PageLayoutEditorDetails>(() => new PageLayoutEditorDetails(this));
        }

        private API API { get; }

        /// <summary>
        /// Containers grouped by "module:section" in lower case.
        /// </summary>
        private OfItemsLookupGroup<string> ByKey { get; }

        private object CreateLocker = new object();

        public override LibrarySection CreateInstance(DatastoreItem datastoreItem) => new LibrarySection(datastoreItem);

        private static string ToKey(string module, string section) => ((module ?? string.Empty) + ":" + (section ?? string.Empty)).ToLowerInvariant();

        #region Get

        public bool Get(LibrarySection.Model model, out LibrarySection librarySection)
        {
            if (model == null)
            {
                librarySection = null;
                return false;
            }

            return Get(model.Module, model.Section, out librarySection);
        }

        public bool Get(string module, string section, out LibrarySection librarySection)
        {
            librarySection = Find(module, section);
            return librarySection != null;
        }

        /// <summary>
        /// The oldest container of the module and section, compared without case; null when there
        /// is none.
        /// </summary>
        public LibrarySection Find(string module, string section)
        {
            if (section.IsEmpty())
            {
                return null;
            }

            if (!ByKey.TryGetValue(ToKey(module, section), out var items))
            {
                return null;
            }

            return items.OrderBy(s => s.Id).FirstOrDefault();
        }

        /// <summary>
        /// The container with the id when it still exists, else the one of the module and section.
        /// </summary>
        public LibrarySection Find(int id, string module, string section)
        {
            if (id > 0 && Get(id, out var item))
            {
                return item;
            }

            return Find(module, section);
        }

        #endregion

        #region Create and update

        /// <summary>
        /// Stores the container described by a section definition file, or updates the fields
        /// that differ when it already exists.
        /// </summary>
        public LibrarySection CreateOrUpdate(Model.LibrarySectionDataModel model)
        {
            var data = new Dictionary<string, string>
            {
                { "name", model.Name ?? model.Section },
                { "displayname", model.DisplayName },
                { "displayinbuilder", model.DisplayInBuilder.ToInteger().ToString() },
                { "spid", model.Spid },
                { "spidid", model.SpidId.ToString() },
                { "pageable", model.IsPageable.ToInteger().ToString() },
                { "onetoonelink", model.OneToOneLink.ToInteger().ToString() },
                { "selector", model.Selector.OrDefault("section." + (model.Name ?? model.Section)) },
                { "usespagespidid", model.UsesPageSpidId.ToInteger().ToString() },
            };

            return CreateOrUpdate(model.Module, model.Section, data);
        }

        /// <summary>
        /// Stores the container of the module and section with the data, or writes the fields
        /// whose stored text differs when it already exists.
        /// </summary>
        private LibrarySection CreateOrUpdate(string module, string sectionName, Dictionary<string, string> data)
        {
            lock (CreateLocker)
            {
                var section = Find(module, sectionName);
                if (section == null)
                {
                    Logger.Important("Creating Section: " + module + "/" + sectionName);
                    data["active"] = "1";
                    data["module"] = module;
                    data["section"] = sectionName;
                    section = Create(data);
                    Invalidate();
                    return section;
                }

                foreach (var key in data.Keys.ToArray())
                {
                    if ((data[key] ?? string.Empty) == (section.Data.Get(key) ?? string.Empty))
                    {
                        data.Remove(key);
                    }
                }

                if (data.Count > 0)
                {
                    section.DatastoreItem.Update(data);
                    Invalidate();
                }

                return section;
            }
        }

        /// <summary>
        /// Adds a container for every <see cref="PageSection"/> type marked with
        /// <see cref="PageSectionAttribute"/>: the section name is the type name and the page
        /// sections made from it are built as that type. Page sections stored under the legacy
        /// name are moved to it, and a container with an auto-install slug is put on that page.
        /// </summary>
        public void Scan()
        {
            foreach (var type in WEBSITE.Plugins.TypesFor<PageSection>())
            {
                var attribute = type.GetCustomAttribute<PageSectionAttribute>(false);
                if (type.IsAbstract || attribute == null)
                {
                    continue;
                }

                try
                {
                    var librarySection = Scan(type, attribute);

                    if (!attribute.UpgradeFromLegacyName.IsEmpty())
                    {
                        UpgradeLegacySections(attribute.UpgradeFromLegacyModule.OrDefault(attribute.Module), attribute.UpgradeFromLegacyName, librarySection);
                    }

                    if (!attribute.AutoInstallToSlug.IsEmpty())
                    {
                        API.Pages.GetOrCreate(attribute.AutoInstallToSlug).PageSections.GetOrCreate(librarySection);
                    }
                }
                catch (Exception ex)
                {
                    WEBSITE.Exceptions.Add(ex, null);
                    Logger.Important($"Error scanning page section {type.FullName}: {ex}");
                }
            }
        }

        private LibrarySection Scan(Type type, PageSectionAttribute attribute)
        {
            var data = new Dictionary<string, string>
            {
                { "name", type.Name },
                { "displayname", attribute.Label.OrDefault(type.Name) },
                { "description", attribute.Description },
                { "displayinbuilder", attribute.IsDisplayable.ToInteger().ToString() },
                { "pageable", attribute.IsPageable.ToInteger().ToString() },
                { PageSection.TypeKey, type.FullName },
            };

            if (!attribute.IconResourcePath.IsEmpty())
            {
                data["icon"] = attribute.IconResourcePath;
            }

            return CreateOrUpdate(attribute.Module, type.Name, data);
        }

        /// <summary>
        /// Points the page sections stored under the old module and section name at the
        /// container.
        /// </summary>
        private void UpgradeLegacySections(string legacyModule, string legacySection, LibrarySection librarySection)
        {
            var sections = API.Pages.Sections.All.Values
                .Where(s => s.Module.IsSameAs(legacyModule) && s.Section.IsSameAs(legacySection))
                .ToArray();

            foreach (var section in sections)
            {
                MoveTo(section, librarySection);
            }

            if (sections.Length > 0)
            {
                Logger.Important($"Upgraded {sections.Length} page sections from {legacyModule}/{legacySection} to {librarySection.Module}/{librarySection.Section}.");
                API.Pages.Sections.Refresh();
            }
        }

        /// <summary>
        /// Stores the container's module, section name, id and type on the page section.
        /// </summary>
        private void MoveTo(PageSection pageSection, LibrarySection librarySection)
        {
            pageSection.DatastoreItem.Update(new Dictionary<string, string>
            {
                { "module", librarySection.Module },
                { "section", librarySection.Section },
                { "sectionid", librarySection.Id.ToString() },
                { PageSection.TypeKey, librarySection.TypeName },
            });
        }

        /// <summary>
        /// Moves the container of the section from the old module to the new one. When the new
        /// module already has that container, the page sections of the old one are moved to it and
        /// the old one is deleted; otherwise the old one is renamed.
        /// </summary>
        public void Upgrade(string fromModule, string section, string toModule)
        {
            lock (CreateLocker)
            {
                var from = All.Values.Where(s => s.Module.IsSameAs(fromModule) && s.Section.IsSameAs(section)).OrderBy(s => s.Id).ToArray();
                if (from.Length == 0)
                {
                    return;
                }

                var to = Find(toModule, section);
                if (to == null)
                {
                    to = from[0];
                    to.DatastoreItem.Update("module", toModule);
                    from = from.Skip(1).ToArray();
                }

                var pageSections = API.Pages.Sections.All.Values
                    .Where(s => s.Module.IsSameAs(fromModule) && s.Section.IsSameAs(section))
                    .ToArray();

                foreach (var pageSection in pageSections)
                {
                    MoveTo(pageSection, to);
                }

                if (from.Length > 0 && !Delete(from, out var errorMessage))
                {
                    Logger.Important($"Deleting the old containers of {fromModule}/{section} failed because {errorMessage}");
                }

                Invalidate();
            }
        }

        #endregion

        #region Maintenance

        /// <summary>
        /// Keeps the oldest container of each module and section, moves the page sections of the
        /// others to it and deletes the others. Returns how many were deleted.
        /// </summary>
        public int DeDupe()
        {
            lock (CreateLocker)
            {
                var duplicates = new List<LibrarySection>();

                foreach (var group in All.Values.GroupBy(s => ToKey(s.Module, s.Section)).Where(g => g.Count() > 1))
                {
                    var ordered = group.OrderBy(s => s.Id).ToArray();
                    var kept = ordered[0];

                    foreach (var duplicate in ordered.Skip(1))
                    {
                        foreach (var pageSection in API.Pages.Sections.All.Values.Where(s => s.SectionId == duplicate.Id).ToArray())
                        {
                            pageSection.SectionId = kept.Id;
                        }

                        duplicates.Add(duplicate);
                    }
                }

                if (duplicates.Count == 0)
                {
                    return 0;
                }

                if (!Delete(duplicates.ToArray(), out var errorMessage))
                {
                    Logger.Important("De-duping containers failed because " + errorMessage);
                    return 0;
                }

                Invalidate();
                return duplicates.Count;
            }
        }

        /// <summary>
        /// Drops the lookups and the page layout editor's list, so both are rebuilt from the
        /// stored containers.
        /// </summary>
        public void Invalidate()
        {
            ByKey.Invalidate();
            _PageLayoutEditorDetails.Invalidate();
        }

        #endregion

        #region Page layout editor

        private Cached<PageLayoutEditorDetails> _PageLayoutEditorDetails { get; }

        /// <summary>
        /// The containers the page layout editor offers.
        /// </summary>
        public PageLayoutEditorDetails ToPageLayoutEditorDetails() => _PageLayoutEditorDetails.Value;

        /// <summary>
        /// The containers of the library as the page layout editor reads them, ordered by module
        /// and display name.
        /// </summary>
        public class PageLayoutEditorDetails : iSerializable
        {
            public PageLayoutEditorDetails(LibrarySections librarySections)
            {
                Containers = librarySections.All.Values
                    .Where(s => s.IsEnabled)
                    .OrderBy(s => s.Module)
                    .ThenBy(s => s.DisplayName)
                    .Select(s => new Container(s))
                    .ToArray();
            }

            [JsonProperty("containers")]
            public Container[] Containers { get; set; }

            public class Container : iSerializable
            {
                public Container(LibrarySection section)
                {
                    Id = section.Id;
                    Module = section.Module;
                    Section = section.Section;
                    DisplayName = section.DisplayName;
                    Icon = $"/remote/?action=resource-image&url={section.Icon}";
                    Spid = section.ItemSpid;
                    IsDisplayedInBuilder = section.IsDisplayedInBuilder;
                    IsPageable = section.IsPageable;
                }

                [JsonProperty("id")]
                public int Id { get; set; }

                [JsonProperty("module")]
                public string Module { get; set; }

                [JsonProperty("section")]
                public string Section { get; set; }

                [JsonProperty("displayName")]
                public string DisplayName { get; set; }

                [JsonProperty("icon")]
                public string Icon { get; set; }

                [JsonProperty("spid")]
                public string Spid { get; set; }

                [JsonProperty("displayInBuilder")]
                public bool IsDisplayedInBuilder { get; set; }

                [JsonProperty("pageable")]
                public bool IsPageable { get; set; }
            }
        }

        #endregion
    } // LibrarySections
}

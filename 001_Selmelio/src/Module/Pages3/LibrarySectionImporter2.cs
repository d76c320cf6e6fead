/*
 * Imports library sections in two ways. LibrarySectionImporter2 reads one JSON resource into a
 * LibrarySectionDataModel on first use and stamps it with the module given to the constructor. It
 * then hands the model to CreateOrUpdate, ensures the model's datastore, and runs the upgrades
 * from older modules. LibrarySectionsImporter instead walks the page-section dictionaries of every
 * resource controller and runs a LibrarySectionImporter for each one. It reports progress through
 * the logger and invalidates the library sections once all of them are done.
 */
using System.Diagnostics;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using Selmelio;

namespace Selmelio.Module.Pages3
{
    public class LibrarySectionImporter2
    {
        private API API { get; }
        private iWebsite WEBSITE => API.WEBSITE;
        private string Module { get; }
        private string FilePath { get; }

        public LibrarySectionImporter2(API api, string module, string resourcePath)
        {
            API = api;
            Module = module;
            FilePath = resourcePath;
            _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
            // Reading and parsing the file waits until Data is first read. The result, including
            // null, is kept for all later reads.
            _Data = ApplicationExtensions.GetLazy<Model.LibrarySectionDataModel?>(DataGetter);
        }

        private Lazy<Model.LibrarySectionDataModel?> _Data { get; }
        private Model.LibrarySectionDataModel? Data => _Data.Value;

        private Model.LibrarySectionDataModel? DataGetter()
        {
            var json = WEBSITE.RESOURCES.Text(FilePath);
            // A missing or empty resource gives null, which makes Import return false.
            if (json.IsEmpty()) {
                Logger.Important($"Error Deserializing: {FilePath} is empty or doesn't exist.");
                return null;
            }
            try {
                // Module always comes from the constructor and overrides whatever the JSON holds.
                // A parse error is recorded and logged and also yields null.
                var data = JsonConvert.DeserializeObject<Model.LibrarySectionDataModel>(json)!;
                data.Module = Module;
                return data;
            } catch (Exception ex) {
                WEBSITE.Exceptions.Add(ex);
                Logger.Important($"Invalid format while deserializing json. file={FilePath}, ex=" + ex.ToString());
            }
            return null;
        }

        public bool Import()
        {
            // Both Data and Section must be present. Otherwise nothing is written, and false tells
            // the caller the file was skipped.
            if (Data == null) {
                return false;
            }
            if (Data.Section == null) {
                return false;
            }
            // Unlike LibrarySectionImporter, the datastore is ensured after the section is saved,
            // and exceptions from these calls are not caught here.
            API.LibrarySections.CreateOrUpdate(Data);
            AutoCreateDatastoreIfNecessary();
            UpgradeModules();
            return true;
        }

        private void AutoCreateDatastoreIfNecessary()
        {
            // Data is not null-checked here because this method is only reached from Import, after
            // that check.
            if (Data.Spid.IsEmpty()) {
                return;
            }
            WEBSITE.Datastores.GetOrCreate(Data.Spid);
        }

        private void UpgradeModules()
        {
            foreach (var upgradeFrom in Data.UpgradeFromModules) {
                if (upgradeFrom.IsEmpty()) {
                    continue;
                }
                Logger.Important($"Upgrading Library Container: section={Data.Section}, from={upgradeFrom}, to={Module}");
                API.LibrarySections.Upgrade(upgradeFrom, Data.Section, Module);
            }
        }

        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;
    }
}

namespace Selmelio.Module.Pages3
{
    public class LibrarySectionsImporter
    {
        private API API { get; }
        private iWebsite WEBSITE => API.WEBSITE;

        public LibrarySectionsImporter(API api)
        {
            API = api;
        }

        public void Import()
        {
            // Progress is logged as percentages, with fixed 0% and 100% lines before and after the
            // loop.
            var logger = WEBSITE.SERVICE.GetLogger(this);
            logger.Important($"0% Installing Page Containers...");
            WEBSITE.RESOURCES.Controllers.All
                .SelectMany(r => r.PageSections.Values)
                .Process(pct =>
                {
                    logger.Important($"{pct}% Installing Page Containers ...");
                }, containerData =>
                {
                    // Each container is imported separately. Its result, which is null when the
                    // upgrade fails, is not checked.
                    var importer = new LibrarySectionImporter(API, containerData);
                    importer.Import();
                }, 20);
            // Invalidate runs once, after all containers have been imported, not after each one.
            API.LibrarySections.Invalidate();
            logger.Important($"100% Installing Page Containers Finished.");
        }
    }
}

/*
 * Search module settings stored as one datastore item, exposed as typed flags and editable through
 * a Search tab of toggles. Constructing it looks for the Search searcher-page library section and,
 * when found, makes sure the /search/ page holds that section.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using System;
using System.Web;

namespace Selmelio.Module.Search
{
    public class Settings : OfItem
    {
        #region Service
        public const string Spid = "search-settings";
        public const string Slug = "/search/";
        private API API { get; }
        public Settings(API api, DatastoreItem item) : base(item)
        {
            API = api;
            AutoCreatePages();
        }
        #endregion

        /// <summary>
        /// Each read asks the pages API to get or create the page at /search/, so reading Page or
        /// SearchPid can create it.
        /// </summary>
        public Page Page => WEBSITE.PagesAPI().Pages.GetOrCreate(Slug);
        public int SearchPid => Page.Id;

        /// <summary>
        /// Static, so one template is shared by all Settings instances and read by ToResultTile.
        /// </summary>
        public static string ResultTile { get; set; }

        /// <summary>
        /// Three features are stored as disabled flags, so a stored true turns them off, and the
        /// public properties invert them.
        /// </summary>
        private bool IsFiltersDisabled => Data.Get<bool>("isfiltersdisabled");

        public bool IsCloseMatchingEnabled => !Data.Get<bool>("isclosematchingdisabled");

        public bool IsFiltersEnabled => !IsFiltersDisabled;

        public bool IsConsoleLoggingEnabled => Data.Get<bool>("isconsoleloggingenabled");
        public bool IsPluralizingEnabled
        {
            get => !IsPluralizingDisabled;
            set { IsPluralizingDisabled = !value; }
        }
        private bool IsPluralizingDisabled
        {
            get => Data.Get<bool>("ispluralizingdisabled");
            set => Data.Update("ispluralizingdisabled", value);
        }

        public void AddTo(Editor editor)
        {
            var tab = editor.Tabs.GetOrCreate("Search");
            // The Off/On labels are swapped for the disabled keys compared with the logging
            // toggle, matching their inverted storage.
            tab.AddFields(Spid, Id, new DatastoreField.Model[] {
                new ToggleField("isconsoleloggingenabled", "Console Logging", "On", "Off"),
                new ToggleField("isfiltersdisabled", "Filters", "Off", "On"),
                new ToggleField("isclosematchingdisabled", "Close Matching", "Off", "On") { Description = "If no results are returned on the initial search, the close match algorithm will be used to return a follow set of results" },

                new ToggleField("ispluralizingdisabled", "Pluralizing", "Off", "On"),
            });
        }

        private void AutoCreatePages()
        {
            LibrarySection section;
            if (WEBSITE.PagesAPI().LibrarySections.Get("Search", "searcher-page", out section))
            {
                Page.PageSections.GetOrCreate(section);
            }
        }
    }
}

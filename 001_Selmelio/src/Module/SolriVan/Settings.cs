using System;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// The settings of the back office: the one item of the "cms-settings" datastore, edited from
    /// the Settings button of the control panel. Plugins add their own tabs to its editor.
    /// </summary>
    public class Settings : OfItem
    {
        public const string Spid = "cms-settings";

        public Settings(SolriVan api, DatastoreItem item) : base(item)
        {
            API = api;
        }

        private SolriVan API { get; }

        /// <summary>
        /// Adds a History tab to every item editor.
        /// </summary>
        public bool IsHistoryTabEnabled => Data.Get<bool>("ishistorytabenabled");

        /// <summary>
        /// The number of rows a manager table shows per page; 0 keeps the default.
        /// </summary>
        public int TableDefaultMaximumRows => Data.Get<int>("tabledefaultmaximumrows");

        /// <summary>
        /// The colour pages give the browser as their theme colour.
        /// </summary>
        public string ThemeColor => Data.Get("themecolor");

        /// <summary>
        /// When the hourly jobs last finished.
        /// </summary>
        public DateTime LastHourlyJobFinishedAt
        {
            get => Data.Get<DateTime>("lasthourlyjobfinishedat");
            set => DatastoreItem.Update("lasthourlyjobfinishedat", value);
        }

        /// <summary>
        /// Applies the row count of the settings to the manager tables.
        /// </summary>
        public void SetTableDefaultMaximumRows()
        {
            var rows = TableDefaultMaximumRows;

            if (rows > 0)
                Table.Hooks.DefaultMaximumRows = rows;
        }

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
                new TextField("themecolor", "Theme Color"),
                new ToggleField("ishistorytabenabled", "History Tab in Editors"),
                new NumberField("tabledefaultmaximumrows", "Rows per Page in Manager Tables")
            );
        }
    }
}

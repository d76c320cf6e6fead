using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The settings of the Pages module, kept in the single item of the "pages3-settings"
    /// datastore.
    /// </summary>
    public class Settings : OfItem
    {
        public const string Spid = "pages3-settings";

        private const string SassVariablesKey = "sassvariables";

        private API API { get; }

        public Settings(API api, DatastoreItem item) : base(item)
        {
            API = api;
        }

        /// <summary>
        /// Added after the name in page titles, e.g. "| My Site".
        /// </summary>
        public string PageTitleSuffix => Data.Get("pagetitlesuffix");

        /// <summary>
        /// Flags are stored negated ("disabled"), so that an unset value leaves the feature on.
        /// </summary>
        public bool AutoGenerateCss => !Data.Get<bool>("isautogeneratecssdisabled");

        public bool IsVisitorTrackingEnabled => !Data.Get<bool>("isvisitortrackingdisabled");

        /// <summary>
        /// The output style of the compiled stylesheets; compressed when none is stored.
        /// </summary>
        public LibSassHost.OutputStyle CssWriterOutputStyle
        {
            get
            {
                var stored = Data.Get("csswriteroutputstyle");
                if (stored.IsEmpty())
                {
                    return LibSassHost.OutputStyle.Compressed;
                }
                return (LibSassHost.OutputStyle)stored.ToInteger();
            }
        }

        /// <summary>
        /// Keeps the Sass variables of the last written site stylesheet, so other stylesheets can
        /// be compiled with them. Nothing is written when they are unchanged.
        /// </summary>
        public void UpdateSassVariables(ConcurrentDictionary<string, string> variables)
        {
            var json = JsonConvert.SerializeObject(variables.OrderBy(v => v.Key).ToDictionary(v => v.Key, v => v.Value));
            if (json == Data.Get(SassVariablesKey))
            {
                return;
            }

            DatastoreItem.Update(SassVariablesKey, json);
        }

        /// <summary>
        /// The kept Sass variables as declarations, e.g. "$primary-colour: #565656;", written the
        /// way the site stylesheet declares them.
        /// </summary>
        public string SassVariablesScss()
        {
            var json = Data.Get(SassVariablesKey);
            if (json.IsEmpty())
            {
                return string.Empty;
            }

            Dictionary<string, string> variables;
            try
            {
                variables = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            }
            catch (Exception ex)
            {
                Logger.Important("Error reading the stored Sass variables.", ex);
                return string.Empty;
            }

            var sb = new StringBuilder();
            foreach (var variable in variables ?? new Dictionary<string, string>())
            {
                if (variable.Key.IsEmpty() || variable.Value.IsEmpty())
                {
                    continue;
                }

                sb.Append("$" + variable.Key.DoReplace("_", "-").ToLowerInvariant() + ": " + variable.Value + ";\n");
            }

            return sb.ToString();
        }
    } // Settings
}

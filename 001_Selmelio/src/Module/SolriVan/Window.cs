/*
 * Describes a window's appearance and state for JSON, with each property serialized under the
 * camel-case name in its attribute. The initializers run before the constructor body, so every
 * value except Glyph is overwritten by the arguments, and Glyph stays empty unless it is assigned
 * later. The active argument is stored as IsEnabled but still serialized as "active".
 */
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan
{
    public class Window : iSerializable
    {
        #region Constructors

        public Window(string type, string name, string icon, string color, bool showClose, string windowMode, bool minimized, bool active)
        {
            Type = type;
            Name = name;
            Icon = icon;
            Color = color;
            ShowClose = showClose;
            WindowMode = windowMode;
            IsMinimized = minimized;
            IsEnabled = active;
        }

        #endregion Constructors

        #region Properties

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("icon")]
        public string Icon { get; set; } = string.Empty;
        [JsonProperty("color")]
        public string Color { get; set; } = string.Empty;
        [JsonProperty("showClose")]
        public bool ShowClose { get; set; } = true;
        [JsonProperty("glyph")]
        public string Glyph { get; set; } = string.Empty;
        [JsonProperty("windowMode")]
        public string WindowMode { get; set; } = "full";
        [JsonProperty("minimized")]
        public bool IsMinimized { get; set; }
        [JsonProperty("active")]
        public bool IsEnabled { get; set; } = true;

        #endregion Properties

    }
}

using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// Tooltip options. The enum-valued settings are write-only and store their names into the
    /// string properties that actually get serialized.
    /// </summary>
    public class Tooltip : iSerializable
    {
        #region ATTRIBUTES

        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        /// <summary>
        /// This string is what gets serialized. It can be set directly, or through Mode, which
        /// overwrites it.
        /// </summary>
        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        public string _Mode { get; set; }

        /// <summary>
        /// Write-only property. Reading the mode back has to go through _Mode.
        /// </summary>
        [JsonIgnore]
        public InteractionModes? Mode
        {
            set
            {
                // Stores the enum name as declared, with no lowercasing. Assigning null clears
                // _Mode, so "mode" is omitted.
                _Mode = value?.ToName();
            }
        }

        /// <summary>
        /// Left out when null.
        /// </summary>
        [JsonProperty("intersect", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Intersect { get; set; }

        /// <summary>
        /// The serialized value for the positioner. It is filled by the Position setter or assigned
        /// directly.
        /// </summary>
        [JsonProperty("position", NullValueHandling = NullValueHandling.Ignore)]
        public string _Position { get; set; }

        /// <summary>
        /// Write-only. The value lives only in _Position.
        /// </summary>
        [JsonIgnore]
        public PositionModes? Position
        {
            set
            {
                // Setting null removes "position" from the output.
                _Position = value?.ToName();
            }
        }

        /// <summary>
        /// Background color of the tooltip.
        /// </summary>
        [JsonProperty("backgroundColor", NullValueHandling = NullValueHandling.Ignore)]
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Color of titles inside the tooltip.
        /// </summary>
        [JsonProperty("titleColor", NullValueHandling = NullValueHandling.Ignore)]
        public string TitleColor { get; set; }

        /// <summary>
        /// See Fonts
        /// </summary>
        [JsonProperty("titleFont", NullValueHandling = NullValueHandling.Ignore)]
        public Font TitleFont { get; set; }

        /// <summary>
        /// Horizontal text alignment in title lines.
        /// </summary>
        [JsonProperty("titleAlign", NullValueHandling = NullValueHandling.Ignore)]
        public string _TitleAlign { get; set; }

        /// <summary>
        /// Write-only. The last assignment to either this property or _TitleAlign wins.
        /// </summary>
        [JsonIgnore]
        public TextAlignments? TitleAlign
        {
            set
            {
                // Enum name kept as declared. Null clears the "titleAlign" key.
                _TitleAlign = value?.ToName();
            }
        }

        /// <summary>
        /// Spacing between lines of text
        /// </summary>
        [JsonProperty("titleSpacing", NullValueHandling = NullValueHandling.Ignore)]
        public double? TitleSpacing { get; set; }

        /// <summary>
        /// Spacing between the title block and the body lines.
        /// </summary>
        [JsonProperty("titleMarginBottom", NullValueHandling = NullValueHandling.Ignore)]
        public double? TitleMarginBottom { get; set; }

        /// <summary>
        /// Color of body lines inside the tooltip.
        /// </summary>
        [JsonProperty("bodyColor", NullValueHandling = NullValueHandling.Ignore)]
        public string BodyColor { get; set; }

        /// <summary>
        /// See Fonts
        /// </summary>
        [JsonProperty("bodyFont", NullValueHandling = NullValueHandling.Ignore)]
        public Font BodyFont { get; set; }

        /// <summary>
        /// 	Horizontal text alignment in body lines.
        /// </summary>
        [JsonProperty("bodyAlign", NullValueHandling = NullValueHandling.Ignore)]
        public string _BodyAlign { get; set; }

        /// <summary>
        /// Write-only. Its value is stored in _BodyAlign.
        /// </summary>
        [JsonIgnore]
        public TextAlignments? BodyAlign
        {
            set
            {
                // Assigning null removes "bodyAlign" from the JSON.
                _BodyAlign = value?.ToName();
            }
        }

        /// <summary>
        /// Spacing between lines of text
        /// </summary>
        [JsonProperty("bodySpacing", NullValueHandling = NullValueHandling.Ignore)]
        public double? BodySpacing { get; set; }

        /// <summary>
        /// Color of footer lines inside the tooltip.
        /// </summary>
        [JsonProperty("footerColor", NullValueHandling = NullValueHandling.Ignore)]
        public string FooterColor { get; set; }

        /// <summary>
        /// See Fonts
        /// </summary>
        [JsonProperty("footerFont", NullValueHandling = NullValueHandling.Ignore)]
        public Font FooterFont { get; set; }

        /// <summary>
        /// Horizontal text alignment in footer lines.
        /// </summary>
        [JsonProperty("footerAlign", NullValueHandling = NullValueHandling.Ignore)]
        public string _FooterAlign { get; set; }

        /// <summary>
        /// Write-only. Its value is stored in _FooterAlign.
        /// </summary>
        [JsonIgnore]
        public TextAlignments? FooterAlign
        {
            set
            {
                // The enum name is kept as declared. Null drops "footerAlign".
                _FooterAlign = value?.ToName();
            }
        }

        /// <summary>
        /// Spacing between lines of text
        /// </summary>
        [JsonProperty("footerSpacing", NullValueHandling = NullValueHandling.Ignore)]
        public double? FooterSpacing { get; set; }

        /// <summary>
        /// 	Spacing between the body and the footer.
        /// </summary>
        [JsonProperty("footerMarginTop", NullValueHandling = NullValueHandling.Ignore)]
        public double? FooterMarginTop { get; set; }

        /// <summary>
        /// A single number, so the same padding is sent for every side.
        /// </summary>
        [JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
        public double? Padding { get; set; }

        /// <summary>
        /// Extra distance to move the end of the tooltip arrow away from the tooltip point.
        /// </summary>
        [JsonProperty("caretPadding", NullValueHandling = NullValueHandling.Ignore)]
        public double? CaretPadding { get; set; }

        /// <summary>
        /// Size, in px, of the tooltip arrow.
        /// </summary>
        [JsonProperty("caretSize", NullValueHandling = NullValueHandling.Ignore)]
        public double? CaretSize { get; set; }

        /// <summary>
        /// Radius of tooltip corner curves.
        /// </summary>
        [JsonProperty("cornerRadius", NullValueHandling = NullValueHandling.Ignore)]
        public double? CornerRadius { get; set; }

        /// <summary>
        /// Color to draw behind the colored boxes when multiple items are in the tooltip.
        /// </summary>
        [JsonProperty("multiKeyBackground", NullValueHandling = NullValueHandling.Ignore)]
        public string MultiKeyBackground { get; set; }

        /// <summary>
        /// 	If true, color boxes are shown in the tooltip.
        /// </summary>
        [JsonProperty("displayColors", NullValueHandling = NullValueHandling.Ignore)]
        public bool? DisplayColors { get; set; }

        /// <summary>
        /// Width of the color box if displayColors is true.
        /// </summary>
        [JsonProperty("boxWidth", NullValueHandling = NullValueHandling.Ignore)]
        public double? BoxWidth { get; set; }

        /// <summary>
        /// Height of the color box if displayColors is true.
        /// </summary>
        [JsonProperty("boxHeight", NullValueHandling = NullValueHandling.Ignore)]
        public double? BoxHeight { get; set; }

        /// <summary>
        /// Padding between the color box and the text.
        /// </summary>
        [JsonProperty("boxPadding", NullValueHandling = NullValueHandling.Ignore)]
        public double? BoxPadding { get; set; }

        /// <summary>
        /// If true and displayColors is true, the point style will be drawn as specified in the pointStyle options (and the borderRadius).
        /// </summary>
        [JsonProperty("usePointStyle", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UsePointStyle { get; set; }

        /// <summary>
        /// Color of the border.
        /// </summary>
        [JsonProperty("borderColor", NullValueHandling = NullValueHandling.Ignore)]
        public string BorderColor { get; set; }

        /// <summary>
        /// Size of the border.
        /// </summary>
        [JsonProperty("borderWidth", NullValueHandling = NullValueHandling.Ignore)]
        public double? BorderWidth { get; set; }

        /// <summary>
        /// 	Is the tooltip rendering RTL text?
        /// </summary>
        [JsonProperty("rtl", NullValueHandling = NullValueHandling.Ignore)]
        public bool? RTL { get; set; }

        /// <summary>
        /// 	This will force the text direction ‘rtl’ or ‘ltr'. This will only modify text alignment, not the order of characters.
        /// </summary>
        [JsonProperty("textDirection", NullValueHandling = NullValueHandling.Ignore)]
        public string TextDirection { get; set; }

        /// <summary>
        /// Position of the tooltip caret in the X direction.
        /// </summary>
        [JsonProperty("xAlign", NullValueHandling = NullValueHandling.Ignore)]
        public string XAlign { get; set; }

        /// <summary>
        /// Position of the tooltip caret in the Y direction.
        /// </summary>
        [JsonProperty("yAlign", NullValueHandling = NullValueHandling.Ignore)]
        public string YAlign { get; set; }

        #endregion
    }
}

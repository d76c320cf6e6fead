/*
 * Models a chart's options object and the plugin, layout, data label and font settings inside it.
 * Legend, title, subtitle, tooltip and data labels are set as typed properties but hidden from the
 * serializer. The computed _Plugins property gathers them, together with any free-form Plugins
 * entries, into the single "plugins" object at serialization time. Font keeps string fields for
 * the JSON and fills them through write-only enum setters.
 */
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.ChartJs.Model {
    /// <summary>
    /// Apart from plugins, each property is null until set and omitted while null, so only what a
    /// builder sets reaches the JSON.
    /// </summary>
    public class Options: iSerializable {
        [JsonProperty("animation", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Animation { get; set; }
		[JsonProperty("responsive", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsResponsive { get; set; }

		[JsonProperty("layout", NullValueHandling = NullValueHandling.Ignore)]
		public Layout Layout { get; set; }

		/// <summary>
		/// Kept out of the top level, because PluginsGetter places it under plugins as "title".
		/// </summary>
		[JsonIgnore]
		public Title Title { get; set; }
		[JsonProperty("scales", NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, Scale> Scales { get; set; }

		[JsonProperty("interaction", NullValueHandling = NullValueHandling.Ignore)]
		public Interaction Interaction { get; set; }

		[JsonProperty("parsing", NullValueHandling = NullValueHandling.Ignore)]
		public OptionsParsing Parsing { get; set; }

		[JsonProperty("showAllTooltips", NullValueHandling = NullValueHandling.Ignore)]
		public bool? ShowAllTooltips { get; set; }

		/// <summary>
		/// Free-form plugin settings keyed by plugin name. The named properties below override
		/// entries that have the same key.
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, iSerializable> Plugins { get; set; }

        [JsonIgnore]
		public Title SubTitle { get; set; }

        [JsonIgnore]
		public Legend Legend { get; set;}

        [JsonIgnore]
		public Tooltip Tooltip { get; set; }

        [JsonIgnore]
        public DataLabelsPlugin DataLabels { get; set; }

		/// <summary>
		/// PluginsGetter always builds a dictionary, so this is never null and "plugins" is always
		/// written, as {} when nothing is set.
		/// </summary>
		[JsonProperty("plugins", NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, iSerializable> _Plugins { get { return PluginsGetter(); } }

		/// <summary>
		/// Copies Plugins first and then writes the typed properties, so with Plugins["legend"] = a
		/// and Legend = b the result holds b. Plugins itself is left unchanged by the copy.
		/// </summary>
		private Dictionary<string, iSerializable> PluginsGetter() {
			var plugins = new Dictionary<string, iSerializable>();

			if (Plugins != null) {
				foreach (var p in Plugins) {
					plugins[p.Key] = p.Value;
				}
			}

			if (Legend != null) plugins["legend"] = Legend;
			if (Title != null) plugins["title"] = Title;
			if (SubTitle != null) plugins["subtitle"] = SubTitle;
			if (Tooltip != null) plugins["tooltip"] = Tooltip;
			if (DataLabels != null) plugins["datalabels"] = DataLabels;

			return plugins;
		}
	}

	/// <summary>
	/// Chart.SetPadding fills Padding, creating the Layout when needed.
	/// </summary>
	public class Layout: iSerializable {
		[JsonProperty("autoPadding", NullValueHandling = NullValueHandling.Ignore)]
		public bool? AutoPadding { get; set; }
		[JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
		public Padding Padding { get; set; }
	}

    /// <summary>
    /// All settings are optional. Chart.ShowAllLabels adds an instance with none of them set.
    /// </summary>
    public class DataLabelsPlugin: iSerializable {
		[JsonProperty("align", NullValueHandling = NullValueHandling.Ignore)]
		public string Align { get; set; }

		[JsonProperty("anchor", NullValueHandling = NullValueHandling.Ignore)]
		public string Anchor { get; set; }

		[JsonProperty("backgroundColor", NullValueHandling = NullValueHandling.Ignore)]
		public string BackgroundColor { get; set; }

		[JsonProperty("borderColor", NullValueHandling = NullValueHandling.Ignore)]
		public string BorderColor { get; set; }

		[JsonProperty("borderRadius", NullValueHandling = NullValueHandling.Ignore)]
		public int? BorderRadius { get; set; }

		[JsonProperty("borderWidth", NullValueHandling = NullValueHandling.Ignore)]
		public int? BorderWidth { get; set; }

		[JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
		public string Color { get; set; }

		[JsonProperty("font", NullValueHandling = NullValueHandling.Ignore)]
		public Font Font { get; set; }

		/// <summary>
		/// A single number here, unlike the Padding object in Layout.
		/// </summary>
		[JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
		public double? Padding { get; set; }

		[JsonProperty("clamp", NullValueHandling = NullValueHandling.Ignore)]
		public string Clamp { get; set; }

		[JsonProperty("clip", NullValueHandling = NullValueHandling.Ignore)]
		public string Clip { get; set; }

		[JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
		public bool? Display { get; set; }


		/// <summary>
		/// Nested settings written under "labels", each holding a font and a colour.
		/// </summary>
		[JsonProperty("labels", NullValueHandling = NullValueHandling.Ignore)]
		public DataLabelsLabels Labels { get; set; }

		[JsonProperty("offset", NullValueHandling = NullValueHandling.Ignore)]
		public double? Offset { get; set; }

		[JsonProperty("opacity", NullValueHandling = NullValueHandling.Ignore)]
		public double? Opacity { get; set; }

		[JsonProperty("rotation", NullValueHandling = NullValueHandling.Ignore)]
		public double? Rotation { get; set; }

		[JsonProperty("textAlign", NullValueHandling = NullValueHandling.Ignore)]
		public string TextAlign { get; set; }

		[JsonProperty("textStrokeColor", NullValueHandling = NullValueHandling.Ignore)]
		public string TextStrokeColor { get; set; }

		[JsonProperty("textStrokeWidth", NullValueHandling = NullValueHandling.Ignore)]
		public double? TextStrokeWidth { get; set; }

		[JsonProperty("textShadowBlur", NullValueHandling = NullValueHandling.Ignore)]
		public double? TextShadowBlur { get; set; }

		[JsonProperty("textShadowColor", NullValueHandling = NullValueHandling.Ignore)]
		public string TextShadowColor { get; set; }



		public class DataLabelsLabels {
            [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
            public Label Title { get; set; }
            [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
            public Label Value { get; set; }

            /// <summary>
            /// Font and Color do not ignore nulls, so an unset one is written as null.
            /// </summary>
            public class Label {
                [JsonProperty("font")]
                public Font Font { get; set; }
                [JsonProperty("color")]
                public string Color { get; set; }
            }
		}
	}

	/// <summary>
	/// Shared by scale titles and data labels. Chart uses Arial at size 16 for its axis titles.
	/// </summary>
	public class Font: iSerializable {
		[JsonProperty("family", NullValueHandling = NullValueHandling.Ignore)]
		public string Family { get; set; }
		[JsonProperty("size", NullValueHandling = NullValueHandling.Ignore)]
		public double? Size { get; set; }

		/// <summary>
		/// Filled through the Style setter below or by direct assignment.
		/// </summary>
		[JsonProperty("style", NullValueHandling = NullValueHandling.Ignore)]
		public string _Style { get; set; }
		[JsonIgnore]
		public FontStyles? Style { set { _Style = value.HasValue ? value.ToName().ToLower() : null; } }

		[JsonProperty("weight", NullValueHandling = NullValueHandling.Ignore)]
		public string _Weight { get; set; }
		/// <summary>
		/// Chart's factories pass bold here, so the stored weight is the lowercased ToName text of
		/// that value.
		/// </summary>
		[JsonIgnore]
		public FontWeights? Weight { set { _Weight = value.HasValue ? value.ToName().ToLower() : null; } }

		[JsonProperty("lineHeight", NullValueHandling = NullValueHandling.Ignore)]
		public double? LineHeight { get; set; }
	}


	/// <summary>
	/// Filled by Chart.SetValueKey, SetXAxisKey and SetYAxisKey, and unset keys are omitted.
	/// </summary>
	public class OptionsParsing {
		[JsonProperty("key", NullValueHandling = NullValueHandling.Ignore)]
		public string Key { get; set; }
		[JsonProperty("xAxisKey", NullValueHandling = NullValueHandling.Ignore)]
		public string XAxisKey { get; set; }
		[JsonProperty("yAxisKey", NullValueHandling = NullValueHandling.Ignore)]
		public string YAxisKey { get; set; }
	}
}

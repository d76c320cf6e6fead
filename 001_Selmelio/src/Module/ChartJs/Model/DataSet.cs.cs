/*
 * Describes chart datasets as JSON-ready objects. DataSetBase carries the shared styling and
 * behaviour fields. DataSet holds plain numbers, and ObjectDataset holds arbitrary objects whose
 * fields are picked by the chart's parsing keys. The two pie dataset types stand apart and take
 * one colour per slice. Nullable fields marked to ignore nulls are left out of the JSON while
 * unset.
 */
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.ChartJs.Model {
    public class DataSetBase: IDataSet, iSerializable {
        public enum CubicInterpolationModes { Default, monotone }

        [JsonProperty("backgroundColor", NullValueHandling = NullValueHandling.Ignore)]
        public string BackgroundColor { get; set; }
        [JsonProperty("borderColor", NullValueHandling = NullValueHandling.Ignore)]
        public string BorderColor { get; set; }
        [JsonProperty("borderWidth", NullValueHandling = NullValueHandling.Ignore)]
        public int? BorderWidth { get; set; }
        [JsonProperty("borderDash", NullValueHandling = NullValueHandling.Ignore)]
        public double[] BorderDash { get; set; }
        [JsonProperty("borderDashOffset", NullValueHandling = NullValueHandling.Ignore)]
        public double? BorderDashOffset { get; set; }
        [JsonProperty("borderJoinStyle", NullValueHandling = NullValueHandling.Ignore)]
        public string _BorderJoinStyle { get; set; }
        /// <summary>
        /// Write-only: stores the ToName text in _BorderJoinStyle, and null clears it so the field
        /// is omitted.
        /// </summary>
        [JsonIgnore]
        public BorderJoinStyles? BorderJoinStyle { set { _BorderJoinStyle = value.HasValue ? value.ToName() : null; } }
        [JsonProperty("capBezierPoints", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CapBezierPoints { get; set; }
        [JsonProperty("stepped", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Stepped { get; set; }
        /// <summary>
        /// Label does not ignore nulls, so an unset label is written as null.
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonIgnore]
        public Types? Type { get; set; }
        /// <summary>
        /// This is null while Type is unset, so the dataset then carries no "type" entry of its
        /// own.
        /// </summary>
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string _Type { get { return Type?.ToName(); } }

		/// <summary>
		/// Serialized as "yAxisID", naming the scale key the dataset plots against, such as one
		/// added by Chart.AddScale.
		/// </summary>
		[JsonProperty("yAxisID", NullValueHandling = NullValueHandling.Ignore)]
		public string YAxisKey { get; set; }

		[JsonIgnore]
		public CubicInterpolationModes? CubicInterpolationMode { get; set; }
		/// <summary>
		/// Lowercases the ToName text of the mode, and is null when no mode is set.
		/// </summary>
		[JsonProperty("cubicInterpolationMode", NullValueHandling = NullValueHandling.Ignore)]
		public string _CubicInterpolationMode { get { return CubicInterpolationMode?.ToName().ToLower(); } }
		[JsonProperty("tension", NullValueHandling = NullValueHandling.Ignore)]
		public double? Tension { get; set; }
		[JsonProperty("fill", NullValueHandling = NullValueHandling.Ignore)]
		public bool? Fill { get; set; }
		[JsonProperty("hidden", NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsHidden { get; set; }

		[JsonProperty("order", NullValueHandling = NullValueHandling.Ignore)]
        public int? Order { get; set; }
	}

    public class DataSet: DataSetBase {
		[JsonProperty("data")]
		public double[] Data { get; set; }
	}

	/// <summary>
	/// Each element of Data is serialized as its own object. Chart.SetValueKey, SetXAxisKey and
	/// SetYAxisKey name which of its fields supply the values.
	/// </summary>
	public class ObjectDataset<T>: DataSetBase {
        public ObjectDataset() { }
        public ObjectDataset(T[] data) { Data = data; }

		[JsonProperty("data")]
		public T[] Data { get; set; }
	}

	/// <summary>
	/// Colours are arrays, one entry per data element, unlike the single strings of DataSetBase.
	/// This generic form has no label.
	/// </summary>
	public class PieDataSet<T>: IDataSet, iSerializable {
		public PieDataSet() { }
        public PieDataSet(T[] items) { Data = items; }

		[JsonProperty("backgroundColor", NullValueHandling = NullValueHandling.Ignore)]
		public string[] BackgroundColors { get; set; }
		[JsonProperty("borderColor", NullValueHandling = NullValueHandling.Ignore)]
		public string[] BorderColors { get; set; }
		[JsonProperty("borderWidth", NullValueHandling = NullValueHandling.Ignore)]
		public int? BorderWidth { get; set; }

		[JsonProperty("data")]
		public T[] Data { get; set; }

		[JsonIgnore]
		public Types? Type { get; set; }
		[JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
		public string _Type { get { return Type?.ToName(); } }
	}


	/// <summary>
	/// Same shape as PieDataSet&lt;T&gt;, but with plain numbers and a label.
	/// </summary>
	public class PieDataSet: IDataSet, iSerializable {
		[JsonProperty("backgroundColor", NullValueHandling = NullValueHandling.Ignore)]
		public string[] BackgroundColors { get; set; }
		[JsonProperty("borderColor", NullValueHandling = NullValueHandling.Ignore)]
		public string[] BorderColors { get; set; }
		[JsonProperty("borderWidth", NullValueHandling = NullValueHandling.Ignore)]
		public int? BorderWidth { get; set; }

		[JsonProperty("data")]
		public double[] Data { get; set; }

		[JsonProperty("label")]
		public string Label { get; set; }

		[JsonIgnore]
		public Types? Type { get; set; }
		[JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
		public string _Type { get { return Type?.ToName(); } }
	}
}

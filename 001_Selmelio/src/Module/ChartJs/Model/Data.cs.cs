/*
 * Holds a chart's datasets and category labels, serialized as "datasets" and "labels".
 */
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.ChartJs.Model {
	public class Data: iSerializable {
		[JsonProperty("datasets")]
		public IDataSet[] DataSets { get; set; }

		[JsonProperty("labels")]
		public string[] Labels { get; set; }
	}
}

/*
 * Builds chart configuration objects and turns them into JSON with Newtonsoft.Json. The static Get
 * overloads funnel downward: the generic one maps items to label/value pairs, the pair overload
 * splits those into labels and one dataset, and the Data overload wraps everything with a
 * responsive title and styled x and y scales. GetPieChart skips scales. The instance methods
 * change the chart fluently, each creating Options and any nested object it needs on first use, so
 * they can follow any factory in any order. ToJson serializes the finished graph.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model {
	public class Chart: iSerializable {

		public static Chart Get<T>(T[] items, Types type, string title, string xTitle, string yTitle, string dataSetLabel, Func<T, KeyValuePair<string, double>> pairGetter) {
			// pairGetter runs once per item, in array order, so the labels and values keep the
			// order of the items.
			var i = (from t in items select pairGetter(t)).ToArray();
			return Get(type, title, xTitle, yTitle, dataSetLabel, i);
		}
		/// <summary>
		/// The scales use the fixed keys "x" and "y", and AddScale with the same key replaces them.
		/// Only the x title gets 20 units of top padding.
		/// </summary>
		public static Chart Get(Types type, string title, string xTitle, string yTitle, Data data){
			return new Chart() {
                Type = type,
                Options = new Options {
					IsResponsive = true,
                    Title = new Title {
                        Display = true,
                        Text = title
                    },
                    Scales = new Dictionary<string, Scale> {
						{ "x", new Scale {
							Display = true,
							Title = new ScaleTitle {
								Display = true,
								Text = xTitle,
								Color = "#4ACAB4",
								Font = new Font {
									Family = "Arial",
									Size = 16,
									Weight = FontWeights.bold,
									LineHeight = 1.2
								},
								Padding = new Padding {
									Top = 20,
									Left = 0,
									Right = 0,
									Bottom = 0
								}
							}
						} },
						{ "y", new Scale {
							Display = true,
							Title = new ScaleTitle {
								Text = yTitle,
								Display = true,
								Color = "#4ACAB4",
								Font = new Font {
									Family = "Arial",
									Size = 16,
									Weight = FontWeights.bold,
									LineHeight = 1.2
								}
							},
							Position = Scale.Positions.left
						} }
					}
                },
				Data = data
			};
		}
		public static Chart Get(Types type, string title, string xTitle, string yTitle, string dataSetLabel, KeyValuePair<string, double>[] dataPairs){
			// Keys become category labels and values become data points, index for index: for
			// [("Mon", 3), ("Tue", 5)] the labels are Mon, Tue and the data is 3, 5.
			var labels = (from p in dataPairs select p.Key).ToArray();
			var values = (from p in dataPairs select p.Value).ToArray();

			var dataset = new DataSet {
				Data = values,
				Label = dataSetLabel,
				BackgroundColor = "#4ACAB4",
				BorderColor = "#4ACAB4",
				BorderWidth = 2
			};

			var data = new Data {
				Labels = labels,
				DataSets = new IDataSet[] { dataset }
			};

			return Get(type, title, xTitle, yTitle, data);
		}
		public static Chart GetPieChart(string title, Data data) {
			return new Chart() {
                Type = Types.pie,
				Options = new Options {
					IsResponsive = true,
					Title = new Title {
						Display = true,
						Text = title
					}
				},
				Data = data
			};
		}

		[JsonIgnore]
		public Types Type { get; set; }
		/// <summary>
		/// Serialized as "type" from the ToName text of Type, while Type itself is ignored by the
		/// serializer.
		/// </summary>
		[JsonProperty("type")]
		public string _Type { get { return Type.ToName(); } }

		[JsonProperty("options", NullValueHandling = NullValueHandling.Ignore)]
		public Options Options { get; set; }

		[JsonProperty("data")]
		public Data Data { get; set; }

		public string ToJson() { return JsonConvert.SerializeObject(this); }

		public Scale AddScale(string key, string title, Scale.Positions position) {
			var scale = new Scale {
				Display = true,
				Title = new ScaleTitle {
					Text = title,
					Display = true,
					Color = "#4ACAB4",
					Font = new Font {
						Family = "Arial",
						Size = 16,
						Weight = FontWeights.bold,
						LineHeight = 1.2
					}
				},
				Position = position
			};

			if (Options == null) Options = new Options();
			if (Options.Scales == null) Options.Scales = new Dictionary<string, Scale>();
			// Indexer assignment overwrites a scale already stored under key instead of throwing.
			Options.Scales[key] = scale;
			return scale;
		}

		/// <summary>
		/// Appends by copying the array into a list and back, which keeps earlier datasets first.
		/// valueKey goes to the chart-wide parsing key, so the last call decides it for every
		/// dataset.
		/// </summary>
		public Chart AddDataset(IDataSet dataset, string valueKey) {
			if (Data == null) Data = new Data();

			var dataSets = new List<IDataSet>();
			if (Data.DataSets != null) dataSets = Data.DataSets.ToList();
			dataSets.Add(dataset);
			Data.DataSets = dataSets.ToArray();

			SetValueKey(valueKey);
			return this;
		}

		public Chart DisableLegend() {
			if (Options == null) Options = new Options();
			if (Options.Legend == null) Options.Legend = new Legend();
			Options.Legend.Display = false;
			return this;
		}

		/// <summary>
		/// SetPadding(5) expands to (5, 5) and then to top, right, bottom and left all 5.
		/// </summary>
		public Chart SetPadding(int padding) { return SetPadding(padding, padding); }

		/// <summary>
		/// SetPadding(10, 20) gives top 10, right 20, bottom 10, left 20, passed to Padding's
		/// constructor in that order.
		/// </summary>
		public Chart SetPadding(int vertical, int horizontal) { return SetPadding(vertical, horizontal, vertical, horizontal); }

		public Chart SetPadding(int top, int right, int bottom, int left) {
			if (Options == null) Options = new Options();
			if (Options.Layout == null) Options.Layout = new Layout();
			Options.Layout.Padding = new Padding(top, right, bottom, left);
			return this;
		}

		public Chart ShowAllLabels() {
			if (Options == null) Options = new Options();
			// Only adds an empty datalabels entry, which Options emits under plugins. An existing
			// one is kept as is.
			if (Options.DataLabels == null) Options.DataLabels = new DataLabelsPlugin();
			return this;
		}

		public Chart SetValueKey(string key) {
			if (Options == null) Options = new Options();
			if (Options.Parsing == null) Options.Parsing = new OptionsParsing();
			Options.Parsing.Key = key;
			return this;
		}

		public Chart SetXAxisKey(string key) {
			if (Options == null) Options = new Options();
			if (Options.Parsing == null) Options.Parsing = new OptionsParsing();
			Options.Parsing.XAxisKey = key;
			return this;
		}

		public Chart SetYAxisKey(string key) {
			if (Options == null) Options = new Options();
			if (Options.Parsing == null) Options.Parsing = new OptionsParsing();
			Options.Parsing.YAxisKey = key;
			return this;
		}
    }
}

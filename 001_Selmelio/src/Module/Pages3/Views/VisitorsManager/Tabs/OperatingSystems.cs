/*
 * Draws a line chart of daily visitors and page views per operating system over the last 60 days.
 * Visitor counts use the "y" axis and page views use a second "y2" axis placed on the right. Each
 * value of VisitorVisit.OperatingSystems yields two data sets, and the enum name shown in the
 * label names both of them.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.ChartJs;
using Selmelio.Module.ChartJs.Model;
using Microsoft.Data.SqlClient;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.VisitorsManager.Tabs
{
	public class OperatingSystems : ArgyleFox.PluginViewTab
	{
		public const string NAME = "OperatingSystems";
		public const string LABEL = "Operating Systems";
		public OperatingSystems(PluginViewInstance req) : base(req, NAME, LABEL)
		{
			Icon = "bar-chart";
		}

		API API => WEBSITE.PagesAPI();

		static readonly string[] Colors = new string[] {
"#f5ccff", "#ccd9ff", "#e6ff99", "#ff8c1a", "#b800e6", "#3366ff", "#ccff33",
"#66ccff", "#660080", "#0033cc", "#99cc00", "#00ffcc", "#e580ff", "#002080", "#4d6600",
 "#33cc33", "#00134d", "#ffb366", "#ff3399", "#d11aff" };

		public override void Configure()
		{
			this.AddChart(ChartGetter);
		}
		Selmelio.Module.ChartJs.Model.Chart ChartGetter()
		{
			var chart = Chart.Get(Selmelio.Module.ChartJs.Model.Types.line, "Visitors by Operating Systems (Last 60 Days)", "Day", "Visitors", GetData());
			chart.AddScale("y2", "Page Views", Scale.Positions.right);
			return chart;
		}
		Data GetData()
		{
			var visitors = VisitorDay.Fetch(API, DateTime.Now.Date.AddDays(-60), DateTime.Now.Date);
			List<DataSet> dataSetsList = new List<DataSet>();
			// count indexes Colors and wraps to 0 after the 20th entry. Because each system takes
			// two colours, systems 1 to 10 use indices 0 to 19, and the 11th system reuses the
			// first system's two colours.
			var count = 0;
			foreach (var item in Selmelio.Core.StringExtensions.ToEnumDictionary<VisitorVisit.OperatingSystems>())
			{
                var e = (VisitorVisit.OperatingSystems)item.Key;
				dataSetsList.Add(
					new DataSet()
					{
						Data = visitors.Select(v => v.OperatingSystem(e)).ToArray(),
						BackgroundColor = Colors[count],
						BorderColor = Colors[count],
						Label = item.Value + " Visitors",
						BorderWidth = 1,
						YAxisKey = "y"
					}
				);
				count++;
				if (count == Colors.Length)
					count = 0;
				dataSetsList.Add(
						new DataSet()
						{
							Data = visitors.Select(v => v.AllOperatingSystem(e)).ToArray(),
							BackgroundColor = Colors[count],
							BorderColor = Colors[count],
							Label = item.Value + " Page Views",
							BorderWidth = 1,
							YAxisKey = "y2"
						}
					);
				count++;
				if (count == Colors.Length)
					count = 0;
			}
			return new Data()
			{
				Labels = visitors.Select(v => v.Label()).ToArray(),
				DataSets = dataSetsList.ToArray()
			};
		}
	}
}

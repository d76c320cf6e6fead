/*
 * Builds the Browsers tab as a pie chart over the last 60 days plus today. It creates one data set
 * for each value of the Browsers enum, holding that browser's distinct-visitor count for every day
 * in the range. Colours come from a fixed twenty-entry palette chosen by a wrapping index.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.ChartJs;
using Selmelio.Module.ChartJs.Model;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Module.Pages3;
using Table = Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.Pages3.Views.VisitorsManager.Tabs
{
	public class Browsers : PluginViewTab
	{
        public const string NAME		= "Browsers";
        public const string LABEL		= "Browsers";

        public Browsers(PluginViewInstance req) : base(req, NAME, LABEL)
        {
            Icon = "bar-chart";
        }

        API API { get { return WEBSITE.PagesAPI(); } }

        /// <summary>
        /// Twenty colours; the index in GetData wraps to 0 when it reaches the end of this array.
        /// </summary>
        private static readonly string[] Colors = new string[]{
                  "#f5ccff", "#ccd9ff", "#e6ff99", "#ff8c1a", "#b800e6",
                              "#3366ff", "#ccff33", "#66ccff", "#660080", "#0033cc",
                              "#99cc00", "#00ffcc", "#e580ff", "#002080", "#4d6600",
                              "#33cc33", "#00134d", "#ffb366", "#ff3399", "#d11aff",
                            };
        
        public override void Configure()
        {
            this.AddChart(ChartGetter);
        }

        private Chart ChartGetter()
        {

            var chart = Chart.Get(Types.pie, "Visitors by Browser (Last 60 Days)", "Day", "Visitors", GetData());
            return chart;
        }



        private Data GetData()
        {
            var api         = API;
            // The end is today's midnight, and Fetch includes a day whose start equals the end, so
            // today is still one of the 61 days; Get always covers each day's full 24 hours.
            var visitors    = VisitorDay.Fetch(api, DateTime.Now.Date.AddDays(-60), DateTime.Now.Date);
            var sets        = new List<DataSet>();

            var idx = 0;
            // Each pair's key is cast back to the Browsers enum, and its value becomes the label
            // prefix.
            foreach (var pair in StringExtensions.ToEnumDictionary<VisitorVisit.Browsers>())
            {
                var browser = (VisitorVisit.Browsers)pair.Key;
                sets.Add(new DataSet
                {
                    Data = visitors.Select(v => v.Browser(browser)).ToArray(),
                    BackgroundColor = Colors[idx],
                    BorderColor = Colors[idx],
                    Label = pair.Value + " Visitors",
                    BorderWidth = 1,
                    YAxisKey = "y"
                });
                // The index advances by two per browser and wraps to 0 on reaching 20, so
                // successive browsers get palette entries 0, 2, 4 up to 18, then 0 again.
                idx++;
                if (idx == Colors.Length)
                    idx = 0;

                idx++;
                if (idx == Colors.Length)
                    idx = 0;
            }

            var data = new Data
            {
                Labels = visitors.Select(v => v.Label()).ToArray(),
                DataSets = sets.ToArray()
            };

            return data;
        }
    }
}

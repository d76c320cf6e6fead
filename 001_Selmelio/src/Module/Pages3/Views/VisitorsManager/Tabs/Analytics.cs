/*
 * Builds the Analytics tab's line chart of daily visitors, Google clicks and page views over the
 * last 60 days plus today, with page views on a second, right-hand axis. Per-day figures come from
 * VisitorDay.Fetch. Other code can add series by putting a factory into the static OnData bag.
 * Each factory is called once per chart build, and the AnalyticsExtension it returns supplies
 * per-date values, a colour, a label and an axis choice for one more data set.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.ChartJs;
using Selmelio.Module.ChartJs.Model;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Module.Pages3;
using Table = Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.Pages3.Views.VisitorsManager.Tabs
{
	public class Analytics : PluginViewTab
	{
        public const string NAME		= "Analytics";
        public const string LABEL		= "Analytics";

        public Analytics(PluginViewInstance req) : base(req, NAME, LABEL)
        {
            Icon = "bar-chart";
        }

        API API { get { return WEBSITE.PagesAPI(); } }

        /// <summary>
        /// Static and shared across all tab instances and threads; a ConcurrentBag does not
        /// guarantee enumeration order, so extension series may appear in any order.
        /// </summary>
        public static ConcurrentBag<Func<AnalyticsExtension>> OnData { get; } = new ConcurrentBag<Func<AnalyticsExtension>>();

        private static readonly string[] Colors = new string[]{
                  "#f5ccff", "#e580ff", "#d11aff", "#b800e6", "#660080",
                              "#ccd9ff", "#3366ff", "#0033cc", "#002080", "#00134d",
                              "#e6ff99", "#ccff33", "#99cc00", "#4d6600", "#ffb366",
                              "#ff8c1a", "#66ccff", "#00ffcc", "#33cc33", "#ff3399"
                            };


        public override void Configure()
        {
            this.AddChart(ChartGetter);
        }

        private Chart ChartGetter()
        {

            // The y2 scale added next is the axis that the page-view series and any right-axis
            // extension refer to by key.
            var chart = Chart.Get(Types.line, "Visitors (Last 60 Days)", "Day", "Visitors", GetData());
            chart.AddScale("y2", "Page Views", Scale.Positions.right);
            return chart;
        }



        private Data GetData()
        {
            // The range runs from midnight 60 days ago to 23:59:59 today, so Fetch yields 61 days;
            // run on 10 March in a non-leap year, the first day is 9 January and the last is 10
            // March.
            var start   = DateTime.Now.Date.AddDays(-60);
            var end     = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            var visitors = VisitorDay.Fetch(API, start, end);

            var sets = new List<DataSet>
            {
                new DataSet {
                    // Every series is projected from the same visitors array, so index i in each
                    // data set and in Labels is the same day.
                    Data = visitors.Select(v => v.Visitors).ToArray(),
                    BackgroundColor = "pink",
                    BorderColor = "#ff3399",

                    Label = "Total Visitors",
                    BorderWidth = 2,
                    YAxisKey = "y"
                },
                new DataSet { 
                    Data = visitors.Select(v => v.GoogleClicks).ToArray(),
                    BackgroundColor = "#cc00ff",
                    BorderColor = "#cc00ff",
                    Label = "Google Clicks",
                    BorderWidth = 2,
                    YAxisKey = "y"
                },
                new DataSet {
                    Data = visitors.Select(v => v.PageViews).ToArray(),
                    BackgroundColor = "green",
                    BorderColor = "green",
                    Label = "Total Page Views",
                    BorderWidth = 2,
                    YAxisKey = "y2"
                }
            };

            foreach (var h in OnData)
            {
                // Each factory builds a fresh extension per chart build; its GetValue is then
                // called once for each of the days.
                var ext = h();
                sets.Add(new DataSet
                {
                    Data = visitors.Select(d => ext.GetValue(d.Date)).ToArray(),
                    BackgroundColor = ext.Color(),
                    BorderColor = ext.Color(),
                    Label = ext.Label(),
                    BorderWidth = 2,
                    YAxisKey = ext.UseRightAxis ? "y2" : "y"
                });
            }

            // Labels come from VisitorDay.Label, one per day, in the same order as the data.
            var data = new Data
            {
                Labels = visitors.Select(v => v.Label()).ToArray(),
                DataSets = sets.ToArray()
            };

            return data;

        }
    }
}

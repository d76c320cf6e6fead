/*
 * Contract for an extra Analytics chart series: a value for each date, a colour, a label and
 * whether to plot it on the right axis.
 */
using Selmelio.Core;
using System;
using System.Collections.Concurrent;

namespace Selmelio.Module.Pages3.Views.VisitorsManager.Tabs
{
    public abstract class AnalyticsExtension
    {
        public abstract double GetValue(DateTime date);
        public abstract string Color();
        public abstract string Label();
        public bool UseRightAxis { get; set; }
    }
}

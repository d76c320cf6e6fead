/*
 * Holds the figures for one shift on a press as settable properties. Nearly all are nullable, so a
 * missing value stays distinct from zero. The operator is a nested CompanyOperator with a name and
 * a numeric id. Nothing is calculated here; the values are only stored.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PlcServer.ObjectModel
{
    public class Shift
    {
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Ended { get; set; }
        public int? PressId { get; set; }
        public double? Bales { get; set; }
        public double? AverageBaleWeight { get; set; }
        public double? AverageMagBaleWeight { get; set; }
        public double? TotalProduction { get; set; }
        public double? AverageOutputWeight { get; set; }
        public double? TotalOutputProduction { get; set; }
        public string? Stack { get; set; }
        public string? Sales { get; set; }
        public string? Product { get; set;}
        public int? Kickouts { get; set; }
        public int? BigBales { get; set; }
        public int? ThreeTies { get; set; }
        public CompanyOperator? Operator { get; set; }
        public double? DownTime { get; set; }
        public double? RunTime { get; set; }
        public double? OperatorStoppage { get; set; }
        public double? OperatorBreakTime { get; set; }
        public double? TotalTime { get; set; }
        public int? MagBales { get; set; }
        public double? StrapperCycleTime { get; set; }
        public double? StrapperCycleTimePerBale { get; set; }
        public double? CyclePerformance { get; set; }
        /// <summary>
        /// Unlike the other time figures, this one is a nullable int, so it cannot hold fractional
        /// values.
        /// </summary>
        public int? PlannedProductionTime { get; set; }
        public double? OverallEquipmentEffectiveness { get; set; }
        public string? CalculatedWith { get; set; }
        public string? AggregatorErrorMessage { get; set; }
        public int? MissedBaleCompleteMessages { get; set; }
        public double? MetricTonnesPerHour { get; set; }
        /// <summary>
        /// This is the only non-nullable figure, so an unset value reads as 0 rather than null.
        /// </summary>
        public double AverageTenBales { get; set; }
    }

    public class CompanyOperator
    {
        public string? Name { get; set; }
        /// <summary>
        /// Id is a plain int, so an operator without one gets 0, while Name may be null.
        /// </summary>
        public int Id { get; set; }
    }

}

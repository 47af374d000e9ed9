using System;

namespace MonitorJsonFormat
{
    /// <summary>
    /// One order of a line's schedule (topic monitor/json/M/{line}/WoSchedule, a JSON array).
    /// </summary>
    public class WorkOrderModel
    {
        public string SerialNo { get; set; }
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public string FormulaName { get; set; }
        public int OrderState { get; set; }
        public int Batch { get; set; }
        public int TargetBatch { get; set; }
        public decimal OrderWeight { get; set; }
        public decimal FinishWeight { get; set; }
    }

    /// <summary>
    /// The mixer's real-time readings (topic monitor/json/M/{line}/ProcessRealTime).
    /// </summary>
    public class MixerMonitor
    {
        public double SetTemp { get; set; }
        public double ActTemp { get; set; }
        public double SetPressure { get; set; }
        public double ActPressure { get; set; }
        public double SetSpeed { get; set; }
        public double ActSpeed { get; set; }
        public double SetTime { get; set; }
        public double ActTime { get; set; }
        public double ActCurrent { get; set; }
        public double ActPower { get; set; }
    }

    /// <summary>
    /// The order the mixer is producing (topic monitor/json/M/{line}/CurrentProductions).
    /// </summary>
    public class RubberModel
    {
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public string FormulaName { get; set; }
        public int Batch { get; set; }
        public int CurrentBatch { get; set; }
    }

    /// <summary>
    /// The last readings of the mixer, and one point of its chart: OrderRank at OrderRankTimeSpan.
    /// </summary>
    public class MixerRealTimeParameterNotify : MixerMonitor
    {
        public int OrderRank { get; set; }
        public TimeSpan OrderRankTimeSpan { get; set; }
    }

    /// <summary>
    /// The order the chart is drawing.
    /// </summary>
    public class MixerWorkOrderNotify : RubberModel
    {
    }
}

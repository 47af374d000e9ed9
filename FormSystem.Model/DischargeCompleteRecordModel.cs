using System;

namespace FormSystem.Model
{
    /// <summary>
    /// 放料完成记录 query: filters (ScaleType 0 and IsMiddleBucket -1 mean any, a null time no bound)
    /// and the page to read.
    /// </summary>
    public class DischargeCompleteRecordModel
    {
        public string WorkOrderNo { get; set; }
        public int ScaleType { get; set; }
        public int IsMiddleBucket { get; set; } = -1;
        public DateTime? FromTime { get; set; }
        public DateTime? ToTime { get; set; }
        public int CurrentPage { get; set; } = 1;
        public int EveryPageCount { get; set; }
    }
}

using System;

namespace ControllerModel
{
    /// <summary>
    /// 操作日志: the shared form, type, operator and time, or one changed field of an entry.
    /// </summary>
    public class OperationLog
    {
        public string OperatingForm { get; set; }
        public string OperatingType { get; set; }
        public string Operator { get; set; }
        public string OperatingContent { get; set; }
        public string Field { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public DateTime OperatingTime { get; set; }
    }

    /// <summary>
    /// 条码扫描结果: the channel type and tank a valid barcode maps to.
    /// </summary>
    public class BarcodeScanningModel
    {
        public int ChannelType { get; set; }
        public int BucketNo { get; set; }
        public string BucketNo2 { get; set; }
    }

    /// <summary>
    /// 物料条码 booked into a tank.
    /// </summary>
    public class MaterialBarcodeModel
    {
        public string Barcode { get; set; }
        public string BucketNo { get; set; }
        public string op1 { get; set; }
    }

    /// <summary>
    /// 报警日志
    /// </summary>
    public class SysAlarmModel
    {
        public string AlarmGroup { get; set; }
        public string AlarmCode { get; set; }
        public string AlarmMsg { get; set; }
        public string AlarmNote { get; set; }
    }
}

/*
 * Holds one material line of a rubber-milling formula: sequence, material identity and barcode,
 * target and actual weights as doubles, tolerances, and the scan and weighing states. Most
 * properties raise PropertyChanged on every assignment, including repeats of the same value.
 * StartTime, HighSpeedTime and LowSpeedTime are plain auto-properties that never notify. Dispose
 * frees no resources; it returns the object to an empty state through the setters, so bindings see
 * each field reset.
 */
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using System;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 塑炼机
    /// </summary>
    public class RubberFormulaDetailModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Section is the only notifying property that Dispose leaves unchanged.
        /// </summary>
        private int _Section = 0;

        /// <summary>
        /// 投料段数
        /// </summary>
        public int Section
        {
            get { return _Section; }
            set
            {
                _Section = value;
                OnPropertyChanged("Section");
            }
        }

        private long _Sequence = 0;

        /// <summary>
        /// 序号
        /// </summary>
        public long Sequence
        {
            get { return _Sequence; }
            set
            {
                _Sequence = value;
                OnPropertyChanged("Sequence");
            }
        }

        private string _MaterialNo = "";

        /// <summary>
        /// 材料号
        /// </summary>
        public string MaterialNo
        {
            get { return _MaterialNo; }
            set
            {
                _MaterialNo = value;
                OnPropertyChanged("MaterialNo");
            }
        }


        private string _MaterialName = "";

        /// <summary>
        /// 材料名称
        /// </summary>
        public string MaterialName
        {
            get { return _MaterialName; }
            set
            {
                _MaterialName = value;
                OnPropertyChanged("MaterialName");
            }
        }

        private string _MaterialBarcode = "";

        /// <summary>
        /// 材料条码
        /// </summary>
        public string MaterialBarcode
        {
            get { return _MaterialBarcode; }
            set
            {
                _MaterialBarcode = value;
                OnPropertyChanged("MaterialBarcode");
            }
        }

        private string _MaterialType = "";
        /// <summary>
        /// 材料类型
        /// </summary>
        public string MaterialType
        {
            get { return _MaterialType; }
            set
            {
                _MaterialType = value;
                OnPropertyChanged("MaterialType");
            }
        }

        /// <summary>
        /// 开始称量时间
        /// </summary>
		public DateTime StartTime { get; set; }
        /// <summary>
        /// 高速时间
        /// </summary>
        public int HighSpeedTime { get; set; }
        /// <summary>
        /// 低速时间
        /// </summary>
        public int LowSpeedTime { get; set; }

        /// <summary>
        /// Weights here are doubles, whereas FormulaDetailModel uses decimal for fields with the
        /// same names.
        /// </summary>
        private double _SetValue = 0;


        /// <summary>
        /// 设定值
        /// </summary>
        public double SetValue
        {
            get { return _SetValue; }
            set
            {
                _SetValue = value;
                OnPropertyChanged("SetValue");
            }
        }

        private double _Drop = 0;

        /// <summary>
        /// 落料量
        /// </summary>
        public double Drop
        {
            get { return _Drop; }
            set
            {
                _Drop = value;
                OnPropertyChanged("Drop");
            }
        }

        /// <summary>
        /// Per the doc comments, OverproofUp carries the minus tolerance and OverproofDown the plus
        /// one. No code in this class uses either value to check ActualValue.
        /// </summary>
        private double _OverproofUp = 0;

        /// <summary>
        /// 超偏－
        /// </summary>
        public double OverproofUp
        {
            get { return _OverproofUp; }
            set
            {
                _OverproofUp = value;
                OnPropertyChanged("OverproofUp");
            }
        }

        private double _OverproofDown = 0;

        /// <summary>
        /// 超偏＋
        /// </summary>
        public double OverproofDown
        {
            get { return _OverproofDown; }
            set
            {
                _OverproofDown = value;
                OnPropertyChanged("OverproofDown");
            }
        }

        private double _ActualValue = 0;

        /// <summary>
        /// 实际值
        /// </summary>
        public double ActualValue
        {
            get { return _ActualValue; }
            set
            {
                _ActualValue = value;
                OnPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// Starts at NotScanning, and Dispose puts it back there.
        /// </summary>
        private RubberBarcodeScanEnum _RubberBarcodeScanEnum = RubberBarcodeScanEnum.NotScanning;


        /// <summary>
        /// 扫码状态
        /// </summary>
        public RubberBarcodeScanEnum RubberBarcodeScanEnum
        {
            get { return _RubberBarcodeScanEnum; }
            set
            {

                _RubberBarcodeScanEnum = value;
                OnPropertyChanged("RubberBarcodeScanEnum");
            }
        }

        /// <summary>
        /// Starts at WaitMetering, and Dispose resets it there as well.
        /// </summary>
        private MeteringEnum _MeteringEnum = MeteringEnum.WaitMetering;

        /// <summary>
        /// 称量状态：0 待称量 1：正在称量 2：称量完成 3：放料中
        /// </summary>
        public MeteringEnum MeteringEnum
        {
            get { return _MeteringEnum; }
            set
            {

                _MeteringEnum = value;
                OnPropertyChanged("MeteringEnum");
            }
        }

        private string _BarcodeErrorMessage = "";

        /// <summary>
        /// 扫码提示信息
        /// </summary>
        public string BarcodeErrorMessage
        {
            get { return _BarcodeErrorMessage; }
            set
            {
                _BarcodeErrorMessage = value;
                OnPropertyChanged("BarcodeErrorMessage");
            }
        }

        /// <summary>
        /// The weight read from a barcode is kept as text, separate from the numeric ActualValue.
        /// </summary>
        private string _BarcodeWeight = "";

        /// <summary>
        /// 读取的重量
        /// </summary>
        public string BarcodeWeight
        {
            get { return _BarcodeWeight; }
            set
            {
                _BarcodeWeight = value;
                OnPropertyChanged("BarcodeWeight");
            }
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        public void Dispose()
        {
            // Each assignment goes through a setter, so subscribers get one PropertyChanged per
            // notifying field. For example, SetValue and ActualValue each raise one even if they
            // are already 0.
            ActualValue = 0;
            Drop = 0;
            // HighSpeedTime and LowSpeedTime are auto-properties, so resetting them raises no
            // notification.
            HighSpeedTime = 0;
            LowSpeedTime = 0;
            MaterialName = "";
            MaterialNo = "";
            MaterialType = "";
            OverproofDown = 0;
            OverproofUp = 0;
            RubberBarcodeScanEnum = RubberBarcodeScanEnum.NotScanning;
            MeteringEnum = MeteringEnum.WaitMetering;
            Sequence = 0;
            SetValue = 0;
            // StartTime is set to the current local time rather than to a default value. Because
            // it is an auto-property, this raises no notification.
            StartTime = System.DateTime.Now;
            BarcodeErrorMessage = "";
            MaterialBarcode = "";
            BarcodeWeight = "";
        }
    }
  
}

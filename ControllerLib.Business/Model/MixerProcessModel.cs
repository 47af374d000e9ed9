/*
 * Describes one step of a mixing process: its set-points (time, temperature, speed, pressure and
 * PID heating terms), the values actually measured for it, its weighing state, and the alarm text
 * and PLC word codes that go with it. Most properties raise PropertyChanged on every assignment,
 * whether or not the value changes, so a bound view refreshes each time a poller writes them. SN
 * is the exception: it notifies only on a real change and also raises IntValueChange with the old
 * and new numbers. Dispose does nothing.
 */
using ControllerLib.Business.Enum;
using System;
using System.ComponentModel;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 混炼过程ModelSwitch报警类
    /// </summary>
    public class MixerProcessModel :INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when anyone has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 事件触发时的 ID 参数
        /// </summary>
        /// <param name="OldValue"></param>
        /// <param name="Value"></param>
        public delegate void IntChangeEventArgs(int OldValue, int Value);

        /// <summary>
        /// 当 ID 号改变时的事件
        /// </summary>
        public event IntChangeEventArgs IntValueChange;

        /// <summary>
        /// 工单时间差
        /// </summary>
        public TimeSpan OrderRankTimeSpan { get; set; }
        /// <summary>
        /// 工单序号
        /// </summary>
        public int OrderRank { get; set; }

        private string _WorkOrderNo= "";
        /// <summary>
        /// 生产工单配方号
        /// </summary>
        public string WorkOrderNo
        {
            get { return _WorkOrderNo; }
            set
            {
                _WorkOrderNo = value;
                OnPropertyChanged("WorkOrderNo");
            }
        }

        private string _FormulaNo = "";
        /// <summary>
        /// 配方号
        /// </summary>
        public string FormulaNo
        {
            get { return _FormulaNo; }
            set
            {
                _FormulaNo = value;
                OnPropertyChanged("FormulaNo");
            }
        }


        private string _FormulaName = "";
        /// <summary>
        /// 配方名称
        /// </summary>
        public string FormulaName
        {
            get { return _FormulaName; }
            set
            {
                _FormulaName = value;
                OnPropertyChanged("FormulaName");
            }
        }

        /// <summary>
        /// Batch, FinishBatch and CurrentBatch are set independently, and no code here keeps
        /// FinishBatch or CurrentBatch within Batch.
        /// </summary>
        private int _Batch = 0;
        /// <summary>
        /// 计划批次数
        /// </summary>
        public int Batch
        {
            get { return _Batch; }
            set
            {
                _Batch = value;
                OnPropertyChanged("Batch");
            }
        }

        private int _FinishBatch = 0;
        /// <summary>
        /// 已完成批数
        /// </summary>
        public int FinishBatch
        {
            get { return _FinishBatch; }
            set
            {
                _FinishBatch = value;
                OnPropertyChanged("FinishBatch");
            }
        }

        private int _CurrentBatch = 0;
        /// <summary>
        /// 当前炼次
        /// </summary>
        public int CurrentBatch
        {
            get { return _CurrentBatch; }
            set
            {
                _CurrentBatch = value;
                OnPropertyChanged("CurrentBatch");
            }
        }

        /// <summary>
        /// SN starts at 0, so the first assignment of any non-zero SN raises both events with an
        /// old value of 0.
        /// </summary>
        private int _SN = 0;
        /// <summary>
        /// 序号
        /// </summary>
        public int SN
        {
            get { return _SN; }
            set
            {
                // Only a real change passes this test, so writing the same SN again raises neither
                // event.
                if (_SN != value)
                {
                    try
                    {
                        // The old value is saved before the field is overwritten so that it can be
                        // handed to IntValueChange. For example, moving SN from 3 to 4 raises
                        // PropertyChanged("SN") and then IntValueChange(3, 4).
                        int oldValue = _SN;
                        _SN = value;
                        OnPropertyChanged("SN");
                        IntValueChange?.Invoke(oldValue, value);
                    }
                    catch (Exception Ex)
                    {
                        // An exception thrown by either event's handlers is logged and swallowed,
                        // so this setter never throws. By then _SN already holds the new value,
                        // and if a PropertyChanged handler threw, IntValueChange is not raised for
                        // that change.
                        Common.Log.GetIns().WriteErrorLog(Ex, Common.Log.LogType.MessageLog);
                    }                    
                }
            }
        }
        /// <summary>
        /// 步骤号
        /// </summary>
        public int StepNo { get; set; }
        /// <summary>
        /// 工序名称
        /// </summary>
        public string ConfigCode { get; set; }
        /// <summary>
        /// 工序类型
        /// 0：加料
        /// 1：修正
        /// 2：终止条件：时间、温度、功率、能量、时间保证
		/// 3：称量
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// MixingTime, Temperature, Speed and Pressure are the step's set-points. The Actual*
        /// properties below hold the measured counterparts and notify on every write in the same
        /// way.
        /// </summary>
        private decimal _MixingTime = 0;
        /// <summary>
        /// 工序混炼时间
        /// </summary>
        public decimal MixingTime
        {
            get { return _MixingTime; }
            set { _MixingTime = value; OnPropertyChanged("MixingTime"); }
        }

        private decimal _Temperature = 0;
        /// <summary>
        /// 工序温度
        /// </summary>
        public decimal Temperature
        {
            get { return _Temperature; }
            set { _Temperature = value; OnPropertyChanged("Temperature"); }
        }

        private decimal _Speed = 0;
        /// <summary>
        /// 工序速度
        /// </summary>
        public decimal Speed
        {
            get { return _Speed; }
            set { _Speed = value; OnPropertyChanged("Speed"); }
        }

        private decimal _Pressure = 0;
        /// <summary>
        /// 工序压力
        /// </summary>
        public decimal Pressure
        {
            get { return _Pressure; }
            set { _Pressure = value; OnPropertyChanged("Pressure"); }
        }


        /// <summary>
        /// Its doc comment repeats MixingTime's, but this property is a separate measured value,
        /// not the set-point.
        /// </summary>
        private decimal _ActualMixingTime = 0;
        /// <summary>
        /// 工序混炼时间
        /// </summary>
        public decimal ActualMixingTime
        {
            get { return _ActualMixingTime; }
            set { _ActualMixingTime = value; OnPropertyChanged("ActualMixingTime"); }
        }

        private decimal _ActualTemperature = 0;
        /// <summary>
        /// 工序温度
        /// </summary>
        public decimal ActualTemperature
        {
            get { return _ActualTemperature; }
            set { _ActualTemperature = value; OnPropertyChanged("ActualTemperature"); }
        }

        private decimal _ActualSpeed = 0;
        /// <summary>
        /// 工序速度
        /// </summary>
        public decimal ActualSpeed
        {
            get { return _ActualSpeed; }
            set { _ActualSpeed = value; OnPropertyChanged("ActualSpeed"); }
        }

        private decimal _ActualPressure = 0;
        /// <summary>
        /// 工序压力
        /// </summary>
        public decimal ActualPressure
        {
            get { return _ActualPressure; }
            set { _ActualPressure = value; OnPropertyChanged("ActualPressure"); }
        }

        private decimal _ActualPower = 0;
        /// <summary>
        /// 工序功率
        /// </summary>
        public decimal ActualPower
        {
            get { return _ActualPower; }
            set { _ActualPower = value; OnPropertyChanged("ActualPower"); }
        }

        private decimal _ActualCurrent = 0;
        /// <summary>
        /// 工序电流
        /// </summary>
        public decimal ActualCurrent
        {
            get { return _ActualCurrent; }
            set { _ActualCurrent = value; OnPropertyChanged("ActualCurrent"); }
        }


        /// <summary>
        /// Starts at WaitMetering.
        /// </summary>
        private MeteringEnum _MeteringEnum = MeteringEnum.WaitMetering;
        /// <summary>
        /// 称量状态：0 待称量 1：正在称量 2：称量完成 3：放料中
        /// </summary>
        public MeteringEnum MeteringEnum
        {
            get { return _MeteringEnum; }
            set { _MeteringEnum = value; OnPropertyChanged("MeteringEnum"); }
        }
        /// <summary>
        /// 条件：加料;时间,温度,功率,能量,时间保证
        /// </summary>
        public int Condition { get; set; }
        /// <summary>
        /// 翻斗时间
        /// </summary>
        public int TippingBucketTime { get; set; }
        /// <summary>
        /// 压砣下降时间
        /// </summary>
        public decimal DownTime { get; set; }
        /// <summary>
        /// 压砣上升时间
        /// </summary>
        public decimal UpTime { get; set; }

        /// <summary>
        /// By their doc comments, ProcessMassage pairs with WordCode and ConditionMassage pairs
        /// with ConditionWordCode. Each pair holds alarm text together with the PLC word address
        /// returned for it.
        /// </summary>
        private string _ProcessMassage = "";
        /// <summary>
        /// 过程消息内容
        /// </summary>
        public string ProcessMassage
        {
            get { return _ProcessMassage; }
            set { _ProcessMassage = value;OnPropertyChanged("ProcessMassage"); }
        }


        /// <summary>
        /// 执行工艺短信报警PLC字地址返回
        /// </summary>
        public string WordCode { get; set; }

        private string _ConditionMassage = "";
        /// <summary>
        /// 结束工序报警短信
        /// </summary>
        public string ConditionMassage
        {
            get { return _ConditionMassage; }
            set { _ConditionMassage = value; OnPropertyChanged("ConditionMassage"); }
        }

        /// <summary>
        /// 结束工艺短信报警PLC字地址返回
        /// </summary>
        public string ConditionWordCode { get; set; }
        /// <summary>
        /// 秤编号
        /// </summary>
        public string DischargeScale { get; set; }

        /// <summary>
        /// The backing field is public, so code that assigns _P directly changes P without raising
        /// PropertyChanged. The same holds for _I and _D.
        /// </summary>
        public decimal _P = 0;
        /// <summary>
        /// 加热P
        /// </summary>
        public decimal P
        {
            get { return _P; }
            set { _P = value; OnPropertyChanged("P"); }
        }

        public decimal _I = 0;
        /// <summary>
        /// 加热I
        /// </summary>
        public decimal I
        {
            get { return _I; }
            set { _I = value; OnPropertyChanged("I"); }
        }

        public decimal _D = 0;
        /// <summary>
        /// 加热D
        /// </summary>
        public decimal D
        {
            get { return _D; }
            set { _D = value; OnPropertyChanged("D"); }
        }

        /// <summary>
        /// 最小转速
        /// </summary>
        public decimal MinRotatingSpeed { get; set; }
        /// <summary>
        /// 最大转速
        /// </summary>
        public decimal MaxRotatingSpeed { get; set; }
        /// <summary>
        /// 物料秤编号
        /// </summary>
        public char[] ArrDischargeScale { get; set; }
        /// <summary>
        /// 低速密炼机 1-true 0-false
        /// </summary>
        public bool IsLowMixer { get; set; }

        /// <summary>
        /// HighLowSpeed is the set value and ActualHighLowSpeed is the value read back.
        /// HighLowSpeedWordCode and HighLowSpeedMassage carry its PLC address and its alarm text.
        /// </summary>
        private int _HighLowSpeed = 0;
        /// <summary>
        /// 高低速
        /// </summary>
        public int HighLowSpeed
        {
            get { return _HighLowSpeed; }
            set { _HighLowSpeed = value; OnPropertyChanged("HighLowSpeed"); }
        }

        /// <summary>
        /// 高低速指令的PLC地址
        /// </summary>
        public string HighLowSpeedWordCode { get; set; }

        private string _HighLowSpeedMassage = "";
        /// <summary>
        /// 高低速报警
        /// </summary>
        public string HighLowSpeedMassage
        {
            get { return _HighLowSpeedMassage; }
            set { _HighLowSpeedMassage = value; OnPropertyChanged("HighLowSpeedMassage"); }
        }

        private int _ActualHighLowSpeed = 0;
        /// <summary>
        /// 实际高低速
        /// </summary>
        public int ActualHighLowSpeed
        {
            get { return _ActualHighLowSpeed; }
            set { _ActualHighLowSpeed = value; OnPropertyChanged("ActualHighLowSpeed"); }
        }

        /// <summary>
        /// 开始称量时间
        /// </summary>
		public DateTime StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
		public DateTime EndTime { get; set; }

        /// <summary>
        /// LineID is a string here, whereas MixerWorkOrderModel stores its LineID as an int.
        /// </summary>
        private string _LineID = "";
        /// <summary>
        /// 生产线编号
        /// </summary>
        public string LineID
        {
            get { return _LineID; }
            set { _LineID = value;OnPropertyChanged("LineID"); }
        }

        /// <summary>
        /// It notifies like the others. Its doc comment repeats MixingTime's, but it holds a
        /// separate value.
        /// </summary>
        private decimal _ActualBatchMixingTime = 0;
        /// <summary>
        /// 工序混炼时间
        /// </summary>
        public decimal ActualBatchMixingTime
        {
            get { return _ActualBatchMixingTime; }
            set { _ActualBatchMixingTime = value; OnPropertyChanged("ActualBatchMixingTime"); }
        }
        
        /// <summary>
        /// Dispose clears no fields and detaches neither PropertyChanged nor IntValueChange
        /// subscribers, so handlers stay attached after a call.
        /// </summary>
        public void Dispose()
        {

        }
    }
}

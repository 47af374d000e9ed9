using System;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// Formula detail row. Only CurrentBatch, ScaleNo, Section, MaterialNo, SetValue, ActualValue
    /// and MeteringEnum raise PropertyChanged, and they do so on every write. The remaining
    /// auto-properties are not pushed to bound views when they change.
    /// </summary>
    public class FormulaDetailModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Dispose resets nothing. Values and subscribers remain as they were.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// 密集排列 = row_number
        /// </summary>
        public long DenseRank { get; set; }
        /// <summary>
        /// 业务unit编码
        /// </summary>
        public string BU_Code { get; set; }

        /// <summary>
        /// 生产线编号
        /// </summary>
        public string LineNo { get; set; }
        /// <summary>
        /// 生产单号
        /// </summary>
        public string WorkOrderNo { get; set; }
        /// <summary>
        /// 配方号
        /// </summary>
        public string FormulaNo { get; set; }
        /// <summary>
        /// 配方名称
        /// </summary>
        public string FormulaName { get; set; }
        /// <summary>
        /// 计划批次数
        /// </summary>
        public Int32 Batch { get; set; }
        private Int32 _CurrentBatch = 0;
        /// <summary>
        /// 当前炼次
        /// </summary>
        public Int32 CurrentBatch
        {
            get { return _CurrentBatch; }
            set
            {
                _CurrentBatch = value;
                OnPropertyChanged("CurrentBatch");
            }
        }
        /// <summary>
        /// ScaleNo stays 0 until assigned, which is outside the 1–3 values listed.
        /// </summary>
        private int _ScaleNo = 0;
        /// <summary>
        /// 秤（1:大秤 2:小秤 3:超小秤）
        /// </summary>
        public int ScaleNo
        {
            get { return _ScaleNo; }
            set
            {
                _ScaleNo = value;
                OnPropertyChanged("ScaleNo");
            }
        }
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
        /// <summary>
        /// 搅拌段数 在塑炼机 代表 每段称量搅拌次数
        /// </summary>
        public int Interval { get; set; }
        public long Sequence { get; set; }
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
        /// <summary>
        /// 材料名称
        /// </summary>
        public string MaterialName { get; set; }
        /// <summary>
        /// 材料类型
        /// </summary>
        public string MaterialType { get; set; }
        /// <summary>
        /// decimal here, while RubberFormulaDetailModel holds SetValue, Drop, the overproof limits
        /// and ActualValue as double.
        /// </summary>
        private decimal _SetValue = 0;
        /// <summary>
        /// 设定值
        /// </summary>
        public decimal SetValue
        {
            get { return _SetValue; }
            set
            {
                _SetValue = value;
                OnPropertyChanged("SetValue");
            }
        }
        /// <summary>
        /// 速度
        /// </summary>
        public decimal Speed { get; set; }
        /// <summary>
        /// 落料量
        /// </summary>
        public decimal Drop { get; set; }

        /// <summary>
        /// 提前关量 StopValue 
        /// </summary>
        public decimal StopValue { get; set; }


        /// <summary>
        /// 超偏－
        /// </summary>
        public decimal OverproofUp { get; set; }
        /// <summary>
        /// 超偏＋
        /// </summary>
        public decimal OverproofDown { get; set; }
        /// <summary>
        /// 点动量
        /// </summary>
        public decimal Inch { get; set; }
        /// <summary>
        /// 皮带运输机编号
        /// </summary>
        public string ConduitNo { get; set; }
        /// <summary>
        /// 通道编号
        /// </summary>
        public int ChannelNo { get; set; }
        /// <summary>
        /// 分区号 （补码，粉类）
        /// </summary>
        public int AreaNo { get; set; }
        /// <summary>
        /// 料斗编号  补码的时候 用此字段
        /// </summary>
        public int BarrelNo { get; set; }
        /// <summary>
        /// 小秤是否共用管道
        /// </summary>
        public bool SharedPipeline { get; set; }
        /// <summary>
        /// 料斗编号
        /// </summary>
        public string BucketNo { get; set; }
        /// <summary>
        /// 料斗组编号
        /// </summary>
        public string BucketGroupNo { get; set; }
        private decimal _ActualValue = 0;
        /// <summary>
        /// 实际值
        /// </summary>
        public decimal ActualValue
        {
            get { return _ActualValue; }
            set
            {
                _ActualValue = value;
                OnPropertyChanged("ActualValue");
            }
        }
        /// <summary>
        /// With no using for the enum namespace, "Enum" resolves through the enclosing
        /// ControllerLib.Business namespace to ControllerLib.Business.Enum, not System.Enum. A new
        /// row starts in WaitMetering.
        /// </summary>
        private Enum.MeteringEnum _MeteringEnum = Enum.MeteringEnum.WaitMetering;
        /// <summary>
        /// 称量状态：0 待称量 1：正在称量 2：称量完成 3：放料中
        /// </summary>
        public Enum.MeteringEnum MeteringEnum
        {
            get { return _MeteringEnum; }
            set
            {
                _MeteringEnum = value;
                OnPropertyChanged("MeteringEnum");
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
        /// 字段说明：料罐和桶的真实编码
        /// </summary>
        public string BucketChannel { get; set; }

        /// <summary>
        /// 真实编码整数
        /// </summary>
        public int BucketChannelNO { get; set; }


        /// <summary>
        /// 询问的时间
        /// </summary>
        public long AskTime { set; get; }

        /// <summary>
        /// 询问
        /// </summary>
        public bool Asking { set; get; }




    }


}

/*
 * Holds one work order for display and production tracking: identity fields, batch counters,
 * weights, and the scale, section-discharge and formula-detail lists. Every notifying property
 * setter raises PropertyChanged with its own name, even when the value is unchanged. Dispose
 * clears part of the order in place and leaves the same instance empty of those values.
 */
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 订单
    /// </summary>
    public class WorkOrderModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 当前订单生产状态
        /// </summary>
        public WorkOrderProductionEnum WorkOrderProductionEnum { get; set; } = WorkOrderProductionEnum.Default;

        /// <summary>
        /// _SerialNo starts as null, unlike the other string fields, which start empty; Dispose
        /// does not reset it.
        /// </summary>
        private string _SerialNo;
        private string _BU_Code = "";
        private string _LineNo = "";
        private string _WorkOrderNo = "";
        private string _LotNo = "";
        private string _FormulaNo = "";
        private string _FormulaName = "";
        /// <summary>
        /// Batch, TargetBatch, FinishBatch and CurrentBatch are independent of each other. No
        /// setter checks one against another or against any range.
        /// </summary>
        private int _Batch = 0;
        private int _TargetBatch = 0;
        private int _FinishBatch = 0;
        private int _CurrentBatch = 0;
        private int _OrderState = 0;
        /// <summary>
        /// The weights use decimal. Nothing here derives FinishWeight from the batches or checks it
        /// against OrderWeight.
        /// </summary>
        private Decimal _OrderWeight = 0;
        private Decimal _FinishWeight = 0;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifications go out on every assignment, including one with the same value, so
        /// subscribers receive an event even when nothing changed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNo
        {
            get { return _SerialNo; }
            set
            {
                _SerialNo = value;
                OnPropertyChanged("SerialNo");
            }
        }
        /// <summary>
        /// 工作区
        /// </summary>
        public string BU_Code
        {
            get { return _BU_Code; }
            set
            {
                _BU_Code = value;
                OnPropertyChanged("BU_Code");
            }
        }
        /// <summary>
        /// 密炼生产线索引
        /// </summary>
        public string LineNo
        {
            get { return _LineNo; }
            set
            {
                _LineNo = value;
                OnPropertyChanged("LineNo");
            }
        }
        /// <summary>
        /// 工单号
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
        /// <summary>  
        /// 块料号
        /// </summary>
        public string LotNo
        {
            get { return _LotNo; }
            set
            {
                _LotNo = value;
                OnPropertyChanged("LotNo");
            }
        }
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
        /// 批次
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
        /// <summary>
        /// 目标批次
        /// </summary>
        public int TargetBatch
        {
            get { return _TargetBatch; }
            set
            {
                _TargetBatch = value;
                OnPropertyChanged("TargetBatch");
            }
        }
        /// <summary>
        /// 完成批次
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
        /// <summary>
        /// 当前批次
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
        /// 当前工单状态
        /// </summary>
        public int OrderState
        {
            get { return _OrderState; }
            set
            {
                _OrderState = value;
                OnPropertyChanged("OrderState");
            }
        }
        /// <summary>
        /// 工单重量
        /// </summary>
        public Decimal OrderWeight
        {
            get { return _OrderWeight; }
            set
            {
                _OrderWeight = value;
                OnPropertyChanged("OrderWeight");
            }
        }
        /// <summary>
        /// 完成重量
        /// </summary>
        public Decimal FinishWeight
        {
            get { return _FinishWeight; }
            set
            {
                _FinishWeight = value;
                OnPropertyChanged("FinishWeight");
            }
        }
        /// <summary>
        /// Call, ScaleFormulaModels, SectionDischarges, FormulaDetailModels and
        /// WorkOrderProductionEnum are auto-properties and raise no PropertyChanged.
        /// </summary>
        public bool Call { get; set; }
        /// <summary>
        /// On a new instance these lists are null until they are assigned or until Dispose creates
        /// them.
        /// </summary>
        public List<ScaleFormulaModel> ScaleFormulaModels { get; set; }
        public List<SectionDischargeModel> SectionDischarges { get; set; }
        /// <summary>
        /// FormulaDetailModels may be null, so Dispose checks it before clearing.
        /// </summary>
        public AsyncObservableCollection<FormulaDetailModel> FormulaDetailModels { get; set; }
        /// <summary>
        /// Resets the identity and batch fields through their setters, so each one raises
        /// PropertyChanged. SerialNo, LotNo, FinishBatch, OrderState, OrderWeight, FinishWeight and
        /// Call keep their values.
        /// </summary>
        public void Dispose()
        {
            // Any exception during the reset is swallowed without logging, and the fields after
            // the failing step are left as they were.
            try
            {
                BU_Code = "";
                LineNo = "";
                WorkOrderNo = "";
                FormulaNo = "";
                FormulaName = "";
                Batch = 0;
                CurrentBatch = 0;
                TargetBatch = 0;
                // WorkOrderProductionEnum returns to Default, the same value a new instance starts
                // with, and raises no notification.
                WorkOrderProductionEnum = WorkOrderProductionEnum.Default;
                // These two lists are replaced with new empty lists, so code still holding the old
                // list objects keeps their contents. FormulaDetailModels, by contrast, is cleared
                // in place, so anything holding that collection sees it emptied.
                ScaleFormulaModels = new List<ScaleFormulaModel>();
                SectionDischarges = new List<SectionDischargeModel>();
                if (FormulaDetailModels != null)
                {
                    FormulaDetailModels.Clear();
                }
            }
            catch (Exception)
            {

            }
        }
    }
}

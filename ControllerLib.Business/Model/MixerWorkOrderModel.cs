/*
 * Represents one mixer work order: its order and formula identity, batch counters, heating PID
 * terms, the mixer line, and two collections of MixerProcessModel steps. Each scalar property
 * raises PropertyChanged on every assignment. The constructor creates ShowProcessModels empty,
 * while MixerProcessModels stays null until a caller assigns it. Dispose resets the identity
 * fields and two of the batch counters, drops the step list and empties the display collection.
 */
using ControllerLib.Business.Convert;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 混炼工单ModelSwitch报警类
    /// </summary>
    public class MixerWorkOrderModel : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public MixerWorkOrderModel()
        {
            // Only the display collection is created here. Code that reads MixerProcessModels
            // before it is assigned gets null.
            ShowProcessModels = new ControllerLib.Business.Convert.AsyncObservableCollection<MixerProcessModel>();
        }
        private string _WorkOrderNo = "";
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



        private string _LineNo = "";
        /// <summary>
        /// 混炼机编号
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
        /// LineID is an int here, while MixerProcessModel.LineID is a string.
        /// </summary>
        private int _LineID = 0;
        /// <summary>
        /// 混炼机ID
        /// </summary>
        public int LineID
        {
            get { return _LineID; }
            set
            {
                _LineID = value;
                OnPropertyChanged("LineID");
            }
        }

        /// <summary>
        /// 工艺集合
        /// </summary>
        public List<MixerProcessModel> MixerProcessModels { get; set; }
        /// <summary>
        /// 显示工艺集合
        /// </summary>
        public AsyncObservableCollection<MixerProcessModel> ShowProcessModels { get; set; }


        /// <summary>
        /// 释放内存资源
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.WorkOrderNo = "";
                this.FormulaNo = "";
                this.FormulaName = "";
                this.Batch = 0;
                this.CurrentBatch = 0;
                // The step list is dropped by reference, while the display collection is emptied
                // in place, so views bound to ShowProcessModels see its items removed. The
                // MixerProcessModel items themselves are not disposed.
                this.MixerProcessModels = null;
                // The null check covers a caller that has set ShowProcessModels to null after
                // construction.
                if (this.ShowProcessModels != null)
                {
                    this.ShowProcessModels.Clear();
                }
            }
            catch (System.Exception)
            { }
        }
    }
}

/*
 * Holds the displayed state of one rubber section: order and formula identity, batch counters, the
 * full material list, and a fixed three-slot window of current materials. Its notifying property
 * setters raise PropertyChanged only when the value actually changes. RefreshCurrentMaterialList
 * copies the last finished material and the next pending ones from FormulaDetailModels into the
 * slots, then bumps UpdateBarcode so that observers get a notification on every refresh. Dispose
 * resets the model to an empty state in place instead of releasing resources.
 */
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using Common;
using System;
using System.ComponentModel;
using System.Linq;

namespace ControllerLib.Business.Model
{
    public class RubberSectionFormulaModel : INotifyPropertyChanged, IDisposable
    {
        private string _WorkOrderNo = "";
        private string _FormulaNo = "";
        private string _FormulaName = "";
        private int _Batch = 0;
        private int _CurrentBatch = 0;
        /// <summary>
        /// These fields are public, so writing them directly skips PropertyChanged and, for
        /// _UpdateBarcode, also skips the 255 wrap in the setter.
        /// </summary>
        public int _Section = 0;
        public int _UpdateBarcode = 0;
        public bool SectionCompleteFlag { get; set; } = false;
        public bool _ScanBarcodeOk = true;
        public RubberSectionFormulaModel()
        {
            // The three slots are created once and then reused. The refresh and Dispose change
            // their contents in place, so references to the slot objects stay valid.
            RubberFormulaDetailModels = new RubberFormulaDetailModel[3];
            for (int i = 0; i < RubberFormulaDetailModels.Length; i++)
            {
                RubberFormulaDetailModels[i] = new RubberFormulaDetailModel();
            }
            FormulaDetailModels = new AsyncObservableCollection<RubberFormulaDetailModel>();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. The setters below call it only after storing
        /// a new value, so handlers read the updated property.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string WorkOrderNo
        {
            get { return _WorkOrderNo; }
            set
            {
                if (_WorkOrderNo != value)
                {
                    _WorkOrderNo = value;
                    OnPropertyChanged("WorkOrderNo");
                }
            }
        }
        public string FormulaNo
        {
            get { return _FormulaNo; }
            set
            {
                if (_FormulaNo != value)
                {
                    _FormulaNo = value;
                    OnPropertyChanged("FormulaNo");
                }
            }
        }
        public string FormulaName
        {
            get { return _FormulaName; }
            set
            {
                if (_FormulaName != value)
                {
                    _FormulaName = value;
                    OnPropertyChanged("FormulaName");
                }
            }
        }
        public int Batch
        {
            get { return _Batch; }
            set
            {
                if (_Batch != value)
                {
                    _Batch = value;
                    OnPropertyChanged("Batch");
                }
            }
        }
        public int CurrentBatch
        {
            get { return _CurrentBatch; }
            set
            {
                if (_CurrentBatch != value)
                {
                    _CurrentBatch = value;
                    OnPropertyChanged("CurrentBatch");
                }
            }
        }
        public int Section
        {
            get { return _Section; }
            set
            {
                if (_Section != value)
                {
                    _Section = value;
                    OnPropertyChanged("Section");
                }
            }
        }
        public int UpdateBarcode
        {
            get { return _UpdateBarcode; }
            set
            {
                if (_UpdateBarcode != value)
                {
                    // Values above 255 are stored as 0, so incrementing from 255 gives 0 rather
                    // than 256. Negative values pass through unchanged.
                    if (value > 255)
                    {
                        _UpdateBarcode = 0;
                    }
                    else
                    {
                        _UpdateBarcode = value;
                    }
                    OnPropertyChanged("UpdateBarcode");
                }
            }
        }
        public bool ScanBarcodeOk
        {
            get { return _ScanBarcodeOk; }
            set
            {
                if (_ScanBarcodeOk != value)
                {
                    _ScanBarcodeOk = value;
                    OnPropertyChanged("ScanBarcodeOk");
                }
            }
        }
        /// <summary>
        /// MaxSection, Interval, SectionProductionEnum and the two collections are plain
        /// auto-properties and raise no change notification.
        /// </summary>
        public int MaxSection { get; set; }
        public int Interval { get; set; }
        public SectionProductionEnum SectionProductionEnum { get; set; }
        public AsyncObservableCollection<RubberFormulaDetailModel> FormulaDetailModels { get; set; }
        public RubberFormulaDetailModel[] RubberFormulaDetailModels { get; set; }
        /// <summary>
        /// 刷新配方数据
        /// </summary>
        public void RefreshCurrentMaterialList()
        {
            try
            {
                // Dispose is called on each existing slot, and any null slot is replaced with a
                // new instance, so all entries are non-null before they are filled below.
                if (RubberFormulaDetailModels != null)
                {
                    for (int i = 0; i < RubberFormulaDetailModels.Length; i++)
                    {
                        if (RubberFormulaDetailModels[i] != null)
                            RubberFormulaDetailModels[i].Dispose();
                        else
                            RubberFormulaDetailModels[i] = new RubberFormulaDetailModel();
                    }
                }
                if (FormulaDetailModels != null)
                {
                    int count = 0;
                    // LastOrDefault picks the completed material that comes last in collection
                    // order; it goes into slot 0 and the pending materials follow it.
                    var lastDone = FormulaDetailModels.Where(rb => rb.MeteringEnum == MeteringEnum.MeteringComplete).LastOrDefault();
                    //构造当前配方列表
                    if (lastDone != null)
                    {
                        count = 1;
                        RubberFormulaDetailModels[0].Dispose();
                        RubberFormulaDetailModels[0].MaterialNo = lastDone.MaterialNo;
                        RubberFormulaDetailModels[0].MaterialName = lastDone.MaterialName;
                        RubberFormulaDetailModels[0].SetValue = lastDone.SetValue;
                        RubberFormulaDetailModels[0].ActualValue = lastDone.ActualValue;
                        RubberFormulaDetailModels[0].Drop = lastDone.Drop;
                        RubberFormulaDetailModels[0].OverproofDown = lastDone.OverproofDown;
                        RubberFormulaDetailModels[0].OverproofUp = lastDone.OverproofUp;
                        RubberFormulaDetailModels[0].MaterialType = lastDone.MaterialType;
                        RubberFormulaDetailModels[0].MaterialBarcode = lastDone.MaterialBarcode;
                        RubberFormulaDetailModels[0].MeteringEnum = lastDone.MeteringEnum;
                        RubberFormulaDetailModels[0].BarcodeWeight = lastDone.BarcodeWeight;
                    }
                    else
                    {
                        count = 0;
                    }
                    // Materials whose state compares at or below Metering fill the slots after the
                    // completed one, in collection order, until slot 2 is used. For example, one
                    // completed material C with pending P1 to P4 gives C, P1, P2; with none
                    // completed it gives P1, P2, P3. count keeps rising past 3, but nothing is
                    // written beyond slot 2.
                    foreach (var rubberFormulaDetailModelss in FormulaDetailModels.Where(rb => rb.MeteringEnum <= MeteringEnum.Metering))
                    {
                        if (count < 3)
                        {
                            RubberFormulaDetailModels[count].Dispose();
                            RubberFormulaDetailModels[count].MaterialNo = rubberFormulaDetailModelss.MaterialNo;
                            RubberFormulaDetailModels[count].MaterialName = rubberFormulaDetailModelss.MaterialName;
                            RubberFormulaDetailModels[count].SetValue = rubberFormulaDetailModelss.SetValue;
                            RubberFormulaDetailModels[count].ActualValue = rubberFormulaDetailModelss.ActualValue;
                            RubberFormulaDetailModels[count].Drop = rubberFormulaDetailModelss.Drop;
                            RubberFormulaDetailModels[count].OverproofDown = rubberFormulaDetailModelss.OverproofDown;
                            RubberFormulaDetailModels[count].OverproofUp = rubberFormulaDetailModelss.OverproofUp;
                            RubberFormulaDetailModels[count].MaterialType = rubberFormulaDetailModelss.MaterialType;
                            RubberFormulaDetailModels[count].MaterialBarcode = rubberFormulaDetailModelss.MaterialBarcode;
                            RubberFormulaDetailModels[count].MeteringEnum = rubberFormulaDetailModelss.MeteringEnum;
                            RubberFormulaDetailModels[count].BarcodeWeight = rubberFormulaDetailModelss.BarcodeWeight;
                        }
                        count++;
                    }
                }
                // UpdateBarcode is bumped after every refresh, even one with no materials, so
                // anything watching it sees a change each time; with the 255 wrap it cycles back
                // to 0.
                UpdateBarcode++;
            }
            catch (Exception ex)
            {
                // Any failure, such as a slot array shorter than three entries, is logged and
                // swallowed. This leaves the slots partly filled and UpdateBarcode unchanged.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }

        /// <summary>
        /// Resets identity, counters and the material lists to empty values. Each notifying setter
        /// raises PropertyChanged only when the value differs, while Interval and
        /// SectionProductionEnum raise nothing. FormulaDetailModels is cleared rather than
        /// replaced, so anything holding that collection sees it emptied. MaxSection and
        /// UpdateBarcode keep their values.
        /// </summary>
        public void Dispose()
        {
            try
            {
                WorkOrderNo = "";
                FormulaNo = "";
                FormulaName = "";
                Batch = 0;
                CurrentBatch = 0;
                Section = 0;
                Interval = 0;
                SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                if (FormulaDetailModels != null)
                {
                    FormulaDetailModels.Clear();
                }
                if (RubberFormulaDetailModels != null)
                {
                    for (int i = 0; i < RubberFormulaDetailModels.Length; i++)
                    {
                        if (RubberFormulaDetailModels[i] != null)
                            RubberFormulaDetailModels[i].Dispose();
                        else
                            RubberFormulaDetailModels[i] = new RubberFormulaDetailModel();
                    }
                }
                //显示当前状态
                SectionCompleteFlag = false;
                // ScanBarcodeOk ends up false here, whereas a new instance starts with true.
                // SectionCompleteFlag raises no notification.
                ScanBarcodeOk = false;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
    }
}

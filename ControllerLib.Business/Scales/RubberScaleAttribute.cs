/*
 * Holds the live state of a rubber scale station as flags that observers can watch, together with
 * a few plain settings for the rubber-moving task. Each notifying setter compares the new value
 * with the stored one and calls OnPropertyChanged, inherited from ScaleAttribute, only on a real
 * change, so writing the same value again sends nothing. ScanCompleteFlag and MScaleCompleteFlag
 * also raise their own event when they drop from true to false. The auto-properties in between
 * (RubberChecks, RemoteCall, RubberProcessEnd and the scan settings) store values without sending
 * any notification.
 */
using ControllerLib.Business.Model;
using System.Collections.Generic;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// Adds scale, conveyor and motion flags to the shared ScaleAttribute state, and relies on that
    /// base class for OnPropertyChanged.
    /// </summary>
    public class RubberScaleAttribute : ScaleAttribute
    {
        private bool _Auto = false;

        public bool Auto
        {
            get { return _Auto; }
            // The name passed to OnPropertyChanged is a literal string, so renaming this property,
            // or any like it below, needs the string changed to match.
            set { if (_Auto != value) { _Auto = value; OnPropertyChanged("Auto"); } }
        }

        private bool _Manual = false;

        public bool Manual
        {
            get { return _Manual; }
            set { if (_Manual != value) { _Manual = value; OnPropertyChanged("Manual"); } }
        }

        private bool _ScaleSensor = false;

        public bool ScaleSensor
        {
            get { return _ScaleSensor; }
            set { if (_ScaleSensor != value) { _ScaleSensor = value; OnPropertyChanged("ScaleSensor"); } }
        }

        private bool _ConveyorSensor = false;

        public bool ConveyorSensor
        {
            get { return _ConveyorSensor; }
            set { if (_ConveyorSensor != value) { _ConveyorSensor = value; OnPropertyChanged("ConveyorSensor"); } }
        }

        /// <summary>
        /// ScaleRun and ConveyorRun follow the same change-only rule: setting ScaleRun to true
        /// twice in a row notifies once.
        /// </summary>
        private bool _ScaleRun = false;
        public bool ScaleRun
        {
            get { return _ScaleRun; }
            set { if (_ScaleRun != value) { _ScaleRun = value; OnPropertyChanged("ScaleRun"); } }
        }

        private bool _ConveyorRun = false;

        public bool ConveyorRun
        {
            get { return _ConveyorRun; }
            set { if (_ConveyorRun != value) { _ConveyorRun = value; OnPropertyChanged("ConveyorRun"); } }
        }

        /// <summary>
        /// 预检查点
        /// </summary>
        public Dictionary<string, string[]> RubberChecks { get; set; }

        /// <summary>
        /// 远程调用
        /// </summary>
        public bool RemoteCall { get; set; }

        #region 移胶任务流程状态
        /// <summary>
        /// 移胶任务流程是否结束
        /// </summary>
        public bool RubberProcessEnd { get; set; }

        #region 扫码
        /// <summary>
        /// 是否扫描胶片条码
        /// </summary>
        public bool ScanRubberBarcode { get; set; } = false;

        /// <summary>
        /// 扫描胶片条码的数量
        /// </summary>
        public int RubberSNum { get; set; } = 1;

        /// <summary>
        /// 需要扫描的条码
        /// </summary>
        public string ScanGeneralBarcode { get; set; } = "";
        #endregion

        /// <summary>
        /// The delegate takes no arguments, so a handler learns neither the sender nor the new
        /// value and must read the property itself.
        /// </summary>
        public delegate void ValueChangeEventArgs();
        public event ValueChangeEventArgs ScanCompleteFlagChange;
        private bool _ScanCompleteFlag = false;
        /// <summary>
        /// 扫码是否完成
        /// </summary>
        public bool ScanCompleteFlag
        {
            get { return _ScanCompleteFlag; }
            set
            {
                if (_ScanCompleteFlag != value)
                {
                    // Fires only on the true-to-false edge, and before the field is updated, so a
                    // handler that reads ScanCompleteFlag still sees true. Going from false to
                    // true raises only PropertyChanged. For example, setting false, true, false
                    // raises ScanCompleteFlagChange once, on the last write, and PropertyChanged
                    // twice.
                    if (_ScanCompleteFlag && !value)
                        ScanCompleteFlagChange?.Invoke();
                    _ScanCompleteFlag = value;
                    OnPropertyChanged("ScanCompleteFlag");
                }
            }
        }

        /// <summary>
        /// Plain notifying flag with no extra event, unlike the completion flag that follows.
        /// </summary>
        private bool _MScaleLinkState = false;
        /// <summary>
        /// 电子秤的交互状态
        /// </summary>
        public bool MScaleLinkState
        {
            get { return _MScaleLinkState; }
            set { if (_MScaleLinkState != value) { _MScaleLinkState = value; OnPropertyChanged("MScaleLinkState"); } }
        }

        public event ValueChangeEventArgs MScaleCompleteFlagChange;
        private bool _MScaleCompleteFlag = false;
        /// <summary>
        /// 电子秤称重是否完成
        /// </summary>
        public bool MScaleCompleteFlag
        {
            get { return _MScaleCompleteFlag; }
            set
            {
                if (_MScaleCompleteFlag != value)
                {
                    // Same edge rule as the scan flag: the event fires on true to false only,
                    // while the stored value is still true, and ahead of the property
                    // notification.
                    if (_MScaleCompleteFlag && !value)
                        MScaleCompleteFlagChange?.Invoke();
                    _MScaleCompleteFlag = value;
                    OnPropertyChanged("MScaleCompleteFlag");
                }
            }
        }

        /// <summary>
        /// 移动任务的条码
        /// </summary>
        private string _Barcode = "";
        /// <summary>
        /// Compared with string equality, so null and "" count as different values and switching
        /// between them notifies.
        /// </summary>
        public string Barcode
        {
            get { return _Barcode; }
            set { if (_Barcode != value) { _Barcode = value; OnPropertyChanged("Barcode"); } }
        }

        #endregion

        /// <summary>
        /// ConveyorExist, IsMovingRubber and IsMovingConveyor use the same change-only setter; none
        /// of them is tied to any other flag in this class.
        /// </summary>
        private bool _ConveyorExist = false;
        public bool ConveyorExist
        {
            get { return _ConveyorExist; }
            set { if (_ConveyorExist != value) { _ConveyorExist = value; OnPropertyChanged("ConveyorExist"); } }
        }

        private bool _IsMovingRubber = false;
        public bool IsMovingRubber
        {
            get { return _IsMovingRubber; }
            set { if (_IsMovingRubber != value) { _IsMovingRubber = value; OnPropertyChanged("IsMovingRubber"); } }
        }

        private bool _IsMovingConveyor = false;
        public bool IsMovingConveyor
        {
            get { return _IsMovingConveyor; }
            set { if (_IsMovingConveyor != value) { _IsMovingConveyor = value; OnPropertyChanged("IsMovingConveyor"); } }
        }

        /// <summary>
        /// The four limit and in-place flags are independent. Nothing here stops the forward and
        /// retreat values from being true at the same time.
        /// </summary>
        private bool _ForwardLimitValue = false;
        public bool ForwardLimitValue
        {
            get { return _ForwardLimitValue; }
            set { if (_ForwardLimitValue != value) { _ForwardLimitValue = value; OnPropertyChanged("ForwardLimitValue"); } }
        }

        private bool _RetreatLimitValue = false;
        public bool RetreatLimitValue
        {
            get { return _RetreatLimitValue; }
            set { if (_RetreatLimitValue != value) { _RetreatLimitValue = value; OnPropertyChanged("RetreatLimitValue"); } }
        }

        private bool _ForwardInPlaceValue = false;
        public bool ForwardInPlaceValue
        {
            get { return _ForwardInPlaceValue; }
            set { if (_ForwardInPlaceValue != value) { _ForwardInPlaceValue = value; OnPropertyChanged("ForwardInPlaceValue"); } }
        }

        private bool _RetreatInPlaceValue = false;
        public bool RetreatInPlaceValue
        {
            get { return _RetreatInPlaceValue; }
            set { if (_RetreatInPlaceValue != value) { _RetreatInPlaceValue = value; OnPropertyChanged("RetreatInPlaceValue"); } }
        }

        /// <summary>
        /// ForewardValue and ReversalValue are stored as separate booleans. Setting one leaves the
        /// other unchanged, so any rule that only one may be true is kept by the caller.
        /// </summary>
        private bool _ForewardValue = false;
        public bool ForewardValue
        {
            get { return _ForewardValue; }
            set { if (_ForewardValue != value) { _ForewardValue = value; OnPropertyChanged("ForewardValue"); } }
        }

        private bool _ReversalValue = false;
        public bool ReversalValue
        {
            get { return _ReversalValue; }
            set { if (_ReversalValue != value) { _ReversalValue = value; OnPropertyChanged("ReversalValue"); } }
        }
    }
}

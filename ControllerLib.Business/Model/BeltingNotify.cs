/*
 * Holds the on/off state of a conveyor belt and its discharge valve as eight boolean flags, so a
 * bound view can follow them. Each flag raises PropertyChanged only when its value actually
 * changes. Every setter compares the new value with the old one before notifying, and Dispose
 * drives all flags back to false through those same setters.
 */
using System;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 传送带Model
    /// </summary>
    public class BeltingNotify : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The field: target puts NonSerialized on the delegate field that backs the event, so
        /// serializing a BeltingNotify does not try to serialize its subscribers.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, and does nothing when there are no
        /// subscribers. The name must match the property's name exactly for bindings to pick it up.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// This flag starts as true, while every other flag starts as false.
        /// </summary>
        private bool _IsAutoMode = true;
        private bool _UseBelting = false;
        private bool _IsDischarging = false;
        private bool _DischargeValveOpen = false;
        private bool _DischargeValveClose = false;
        private bool _BeltBagSensor = false;
        private bool _BeltingForward = false;
        private bool _BeltingReversal = false;

        /// <summary>
        /// 手自动
        /// </summary>
        public bool IsAutoMode
        {
            get { return _IsAutoMode; }
            set
            {
                // The equality check makes a repeated write of the same value silent, so a poller
                // that rewrites the same state on each cycle raises no event.
                if (_IsAutoMode != value)
                {
                    _IsAutoMode = value;
                    OnPropertyChanged("IsAutoMode");
                }
            }
        }
        /// <summary>
        /// 是否开启
        /// </summary>
        public bool UseBelting
        {
            get { return _UseBelting; }
            set
            {
                if (_UseBelting != value)
                {
                    _UseBelting = value;
                    OnPropertyChanged("UseBelting");
                }
            }
        }
        /// <summary>
        /// 正在放料中
        /// </summary>
        public bool IsDischarging
        {
            get { return _IsDischarging; }
            set
            {
                if (_IsDischarging != value)
                {
                    _IsDischarging = value;
                    OnPropertyChanged("IsDischarging");
                }
            }
        }
        /// <summary>
        /// 卸料阀开
        /// </summary>
        public bool DischargeValveOpen
        {
            get { return _DischargeValveOpen; }
            set
            {
                if (_DischargeValveOpen != value)
                {
                    _DischargeValveOpen = value;
                    OnPropertyChanged("DischargeValveOpen");
                }
            }
        }
        /// <summary>
        /// 卸料阀关
        /// </summary>
        public bool DischargeValveClose
        {
            get { return _DischargeValveClose; }
            set
            {
                if (_DischargeValveClose != value)
                {
                    _DischargeValveClose = value;
                    OnPropertyChanged("DischargeValveClose");
                }
            }
        }
        /// <summary>
        /// 有胶皮袋
        /// </summary>
        public bool BeltBagSensor
        {
            get { return _BeltBagSensor; }
            set
            {
                if (_BeltBagSensor != value)
                {
                    _BeltBagSensor = value;
                    OnPropertyChanged("BeltBagSensor");
                }
            }
        }
        /// <summary>
        /// 正转输送
        /// </summary>
        public bool BeltingForward
        {
            get { return _BeltingForward; }
            set
            {
                if (_BeltingForward != value)
                {
                    _BeltingForward = value;
                    OnPropertyChanged("BeltingForward");
                }
            }
        }
        /// <summary>
        /// 反转输送
        /// </summary>
        public bool BeltingReversal
        {
            get { return _BeltingReversal; }
            set
            {
                if (_BeltingReversal != value)
                {
                    _BeltingReversal = value;
                    OnPropertyChanged("BeltingReversal");
                }
            }
        }


        public void Dispose()
        {
            // Dispose goes through the setters rather than the fields, so a notification fires
            // only for flags that were true. For example, on a freshly built instance only
            // IsAutoMode raises an event, because it is true by default, and it ends up false
            // rather than at its initial true.
            this.BeltBagSensor = false;
            this.BeltingForward = false;
            this.BeltingReversal = false;
            this.DischargeValveOpen = false;
            this.DischargeValveClose = false;
            this.IsAutoMode = false;
            this.UseBelting = false;
            this.IsDischarging = false;
        }
    }
}

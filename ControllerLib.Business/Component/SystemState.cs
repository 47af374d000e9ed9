/*
 * Holds machine and line status flags that the UI binds to, each raising PropertyChanged through
 * OnPropertyChanged. Remote and Scram also raise the separate ValueChange event with their new
 * value, so code that is not bound can react to those two switches. The setters fall into two
 * groups: some notify on every assignment even when the value is unchanged, and others only on an
 * actual change. A caller that writes the same value again therefore refreshes only the first
 * group.
 */
using Common;
using System;
using System.ComponentModel;
using System.Windows;

namespace ControllerLib.Business.Component
{
    public class SystemState : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Handler signature for ValueChange: the property name as a string, "Remote" or "Scram",
        /// and the new value boxed as object.
        /// </summary>
        public delegate void ValueChangeEventArgs(string propertyName, object Value);
        /// <summary>
        /// Raised only from the Remote and Scram setters, and only when the value actually changes.
        /// </summary>
        public event ValueChangeEventArgs ValueChange;
        public event PropertyChangedEventHandler PropertyChanged;
        #region 所有属性都实现OnPropertyChanged

        /// <summary>
        /// Does nothing when no handler has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                        new PropertyChangedEventArgs(propertyName));
        }

        #endregion 所有属性都实现OnPropertyChanged
        #region 字段

        /// <summary>
        /// Starts Collapsed.
        /// </summary>
        private Visibility _FactoryDog = Visibility.Collapsed;
        private bool _Running = false;
        private bool _Ready = false;
        private bool _Pause = false;
        private bool _Auto = false;
        private bool _Manual = false;
        private bool _Loacl = false;
        private bool _Remote = false;
        private bool _Scram = false;
        /// <summary>
        /// Unlike the other flags, ResetComplete and PLCError start true, so before any update the
        /// state reads as reset complete and PLC in error.
        /// </summary>
        private bool _ResetComplete = true;
        private bool _Loading = false;
        private bool _PLCError = true;
        private bool _AreaLinkOk = false;
        private bool _AreaOk = false;
        private bool _ACallLight = false;
        private bool _BCallLight = false;
        private bool _AMeteringlLight = false;
        private bool _BMeteringlLight = false;
        private bool _ADischargeLight = false;
        private bool _BDischargeLight = false;
        private bool _AReadyLight = false;
        private bool _BReadyLight = false;
        private bool _RemoteDatabaseConnection = false;
        private short _LineNo = 0;
        #endregion
        #region 属性
        #region 报警全屏显示
        /// <summary>
        /// Notifies on every assignment, so writing Collapsed again still refreshes bindings.
        /// </summary>
        public Visibility FactoryDog
        {
            get
            {
                return _FactoryDog;
            }
            set
            {
                if (_FactoryDog != value)
                {
                    _FactoryDog = value;
                }
                OnPropertyChanged("FactoryDog");
            }
        }
        #endregion 报警全屏显示

        /// <summary>
        /// Always notifies, even when the same value is written again.
        /// </summary>
        public bool Running
        {
            get
            {
                return _Running;
            }
            set
            {
                if (_Running != value)
                {
                    _Running = value;

                }
                OnPropertyChanged("Running");
            }
        }

        /// <summary>
        /// Ready, Pause, Auto, Manual and Loacl notify only when the value changes.
        /// </summary>
        public bool Ready
        {
            get
            {
                return _Ready;
            }
            set
            {
                if (_Ready != value)
                {
                    _Ready = value;
                    OnPropertyChanged("Ready");
                }
            }
        }

        public bool Pause
        {
            get
            {
                return _Pause;
            }
            set
            {
                if (_Pause != value)
                {
                    _Pause = value;

                    OnPropertyChanged("Pause");

                }
            }
        }

        public bool Auto
        {
            get
            {
                return _Auto;
            }
            set
            {
                if (_Auto != value)
                {
                    _Auto = value;
                    OnPropertyChanged("Auto");

                }
            }
        }

        public bool Manual
        {
            get
            {
                return _Manual;
            }
            set
            {
                if (_Manual != value)
                {
                    _Manual = value;
                    OnPropertyChanged("Manual");

                }
            }
        }

        /// <summary>
        /// The name is used exactly as spelled; the string passed to OnPropertyChanged must match
        /// the property name, or bindings to it will not update.
        /// </summary>
        public bool Loacl
        {
            get
            {
                return _Loacl;
            }
            set
            {
                if (_Loacl != value)
                {
                    _Loacl = value;
                    OnPropertyChanged("Loacl");

                }
            }
        }

        /// <summary>
        /// On a change, ValueChange fires before PropertyChanged, so its handlers find the new
        /// value already stored; writing the same value raises neither event.
        /// </summary>
        public bool Remote
        {
            get
            {
                return _Remote;
            }
            set
            {
                if (_Remote != value)
                {
                    _Remote = value;
                    if (ValueChange != null)
                        ValueChange("Remote", value);
                    OnPropertyChanged("Remote");
                }
            }
        }

        /// <summary>
        /// ValueChange fires only on a real change, but PropertyChanged fires on every assignment,
        /// including repeats of the current value.
        /// </summary>
        public bool Scram
        {
            get
            {
                return _Scram;
            }
            set
            {
                if (_Scram != value)
                {
                    _Scram = value;
                    if (ValueChange != null)
                        ValueChange("Scram", value);
                }
                OnPropertyChanged("Scram");
            }
        }

        /// <summary>
        /// Starts true and notifies on every assignment.
        /// </summary>
        public bool ResetComplete
        {
            get
            {
                return _ResetComplete;
            }
            set
            {
                if (_ResetComplete != value)
                {
                    _ResetComplete = value;
                }
                OnPropertyChanged("ResetComplete");
            }
        }

        /// <summary>
        /// Notifies on every assignment, like ResetComplete.
        /// </summary>
        public bool Loading
        {
            get
            {
                return _Loading;
            }
            set
            {
                if (_Loading != value)
                {
                    _Loading = value;
                }
                OnPropertyChanged("Loading");
            }
        }

        /// <summary>
        /// Starts true and notifies only on change, so a first write of true raises nothing.
        /// </summary>
        public bool PLCError
        {
            get
            {
                return _PLCError;
            }
            set
            {
                if (_PLCError != value)
                {
                    _PLCError = value;
                    OnPropertyChanged("PLCError");
                }
            }
        }

        /// <summary>
        /// Notifies only on change, as AreaOk below does.
        /// </summary>
        public bool AreaLinkOk
        {
            get
            {
                return _AreaLinkOk;
            }
            set
            {
                if (_AreaLinkOk != value)
                {
                    _AreaLinkOk = value;
                    OnPropertyChanged("AreaLinkOk");
                }
            }
        }

        public bool AreaOk
        {
            get
            {
                return _AreaOk;
            }
            set
            {
                if (_AreaOk != value)
                {
                    _AreaOk = value;
                    OnPropertyChanged("AreaOk");
                }
            }
        }

        #region 小车状态

        /// <summary>
        /// The A and B call, metering, discharge and ready lights all follow one rule:
        /// PropertyChanged fires only when the value flips.
        /// </summary>
        public bool ACallLight
        {
            get
            {
                return _ACallLight;
            }
            set
            {
                if (_ACallLight != value)
                {
                    _ACallLight = value;
                    OnPropertyChanged("ACallLight");
                }
            }
        }

        public bool BCallLight
        {
            get
            {
                return _BCallLight;
            }
            set
            {
                if (_BCallLight != value)
                {
                    _BCallLight = value;
                    OnPropertyChanged("BCallLight");
                }
            }
        }

        public bool AMeteringlLight
        {
            get
            {
                return _AMeteringlLight;
            }
            set
            {
                if (_AMeteringlLight != value)
                {
                    _AMeteringlLight = value;
                    OnPropertyChanged("AMeteringlLight");
                }
            }
        }

        public bool BMeteringlLight
        {
            get
            {
                return _BMeteringlLight;
            }
            set
            {
                if (_BMeteringlLight != value)
                {
                    _BMeteringlLight = value;
                    OnPropertyChanged("BMeteringlLight");
                }
            }
        }

        public bool ADischargeLight
        {
            get
            {
                return _ADischargeLight;
            }
            set
            {
                if (_ADischargeLight != value)
                {
                    _ADischargeLight = value;
                    OnPropertyChanged("ADischargeLight");
                }
            }
        }

        public bool BDischargeLight
        {
            get
            {
                return _BDischargeLight;
            }
            set
            {
                if (_BDischargeLight != value)
                {
                    _BDischargeLight = value;
                    OnPropertyChanged("BDischargeLight");
                }
            }
        }

        public bool AReadyLight
        {
            get
            {
                return _AReadyLight;
            }
            set
            {
                if (_AReadyLight != value)
                {
                    _AReadyLight = value;
                    OnPropertyChanged("AReadyLight");
                }
            }
        }

        public bool BReadyLight
        {
            get
            {
                return _BReadyLight;
            }
            set
            {
                if (_BReadyLight != value)
                {
                    _BReadyLight = value;
                    OnPropertyChanged("BReadyLight");
                }
            }
        }

        #endregion 小车状态
        // 判断远程数据库是否连接
        public bool RemoteDatabaseConnection
        {
            get
            {
                return _RemoteDatabaseConnection;
            }
            set
            {
                if (_RemoteDatabaseConnection != value)
                {
                    _RemoteDatabaseConnection = value;
                    OnPropertyChanged("RemoteDatabaseConnection");
                }
            }
        }
        /// <summary>
        /// Starts at 0 and notifies only on change.
        /// </summary>
        public short LineNo
        {
            get { return _LineNo; }
            set
            {
                if (_LineNo != value)
                {
                    _LineNo = value;
                    OnPropertyChanged("LineNo");
                }
            }
        }
        #endregion

        /// <summary>
        /// Disposing changes no state and raises no events.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

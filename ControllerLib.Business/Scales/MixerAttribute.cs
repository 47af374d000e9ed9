/*
 * Keeps five boolean status flags (Running, Ready, Pause, Auto, PLCError) and reports their
 * changes through INotifyPropertyChanged so bound views can update. Ready, Pause, Auto and
 * PLCError raise PropertyChanged only when the stored value actually changes, but Running raises
 * it on every assignment. Auto also raises the custom ValueChange event, passing the property name
 * and the new value boxed as object.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 秤斗属性
    /// </summary>
    public class MixerAttribute : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 值改变委托
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="Value"></param>
        public delegate void ValueChangeEventArgs(string propertyName, object Value);

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 触发属性改变事件
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so this check skips raising instead of
            // invoking a null delegate.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 值改变事件
        /// </summary>
        public event ValueChangeEventArgs ValueChange;
        /// <summary>
        /// 机组运行中
        /// </summary>
        private bool _Running = false;
        /// <summary>
        /// 机组运行中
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
                // This call sits outside the inequality check, so assigning true twice sends two
                // notifications, unlike the other flags.
                OnPropertyChanged("Running");
            }
        }
        /// <summary>
        /// 就绪
        /// </summary>
        private bool _Ready = false;
        /// <summary>
        /// 就绪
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
                    // Writing the value already stored does nothing, so subscribers hear only real
                    // transitions.
                    OnPropertyChanged("Ready");
                }
            }
        }
        /// <summary>
        /// 暂停
        /// </summary>
        private bool _Pause = false;
        /// <summary>
        /// 暂停
        /// </summary>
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
        /// <summary>
        /// 自动状态
        /// </summary>
        private bool _Auto = false;
        /// <summary>
        /// 自动状态
        /// </summary>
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
                    // ValueChange runs before PropertyChanged, so its handlers see the new value
                    // first; with no handlers attached it is skipped.
                    if (ValueChange != null)
                        ValueChange("Auto", value);

                    OnPropertyChanged("Auto");
                }
            }
        }

        /// <summary>
        /// 秤故障
        /// </summary>
        private bool _PLCError = true;
        /// <summary>
        /// 秤故障
        /// </summary>
        public bool PLCError
        {
            get
            {
                return _PLCError;
            }
            set
            {
                // The backing field starts as true, so a first assignment of false notifies, while
                // a first assignment of true stays silent.
                if (_PLCError != value)
                {
                    _PLCError = value;
                    OnPropertyChanged("PLCError");
                }
            }
        }

        #region Dispose
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}

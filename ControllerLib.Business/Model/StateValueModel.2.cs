/*
 * Holds one boolean state, tagged with the index given at construction. Setting Value to a
 * different value stores it, raises PropertyChanged, and then raises ValueChange with the index
 * and the new value. Setting the same value raises nothing, and Dispose does nothing.
 */
using Common;
using System;
using System.ComponentModel;

namespace ControllerLib.Business.Model
{
    public class StateValueModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Index is private and fixed by the constructor; it is passed as the first argument of
        /// ValueChange.
        /// </summary>
        private int Index { get; set; }

        /// <summary>
        /// 值是否变化
        /// </summary>
        /// <param name="AttributeIndex">PCInterface.AttributeIndex</param>
        /// <param name="Value">值</param>
        public delegate void ValueChangeEventArgs(int AttributeIndex, bool Value);
        /// <summary>
        /// 值是否变化
        /// </summary>
        public event ValueChangeEventArgs ValueChange;
        public StateValueModel(int Index)
        {
            this.Index = Index;
        }
        private bool _Value = false;
        public bool Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    // The new value is stored before any handler runs. If a PropertyChanged
                    // handler throws, ValueChange is skipped for this change and the exception is
                    // only logged.
                    try
                    {
                        _Value = value;
                        OnPropertyChanged("Value");
                        if (ValueChange != null)
                        {
                            ValueChange(Index, value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
                    }
                }
            }
        }
    }
}

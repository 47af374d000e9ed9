/*
 * Wraps one indexed boolean state. Each set of Value stores it, raises the inherited
 * property-change notification, and then raises ValueChange with Index and the new value, so one
 * handler can serve many instances.
 */
using PresentationCore.Utils;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 日期：2019/08/21
    /// 功能：状态值
    /// </summary>
    public class StateValueModel : AttributeChangeEvent
    {
        public delegate void ValueChangeEventArgs(int AttributeIndex,bool Value);
        public event ValueChangeEventArgs ValueChange;

        public StateValueModel(int index)
        {
            Index = index;
        }

        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get; set; }

        private bool _value { get; set; }
        /// <summary>
        /// 状态值
        /// </summary>
        public bool Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyPropertyChanged();
                // Fires on every assignment, including repeats of the same value.
                ValueChange?.Invoke(Index, value);
            }
        }
    }
}

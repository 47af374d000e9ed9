/*
 * A WPF multi-value converter that reduces a set of bound values to a single bool and works one
 * way only.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace ControllerLib.Business.Convert
{
    /// <summary>
    /// Boolean 多值转换器 参数值为 BatchAlarm 时逻辑OR
    /// </summary>
    public class MultiBoolConvert : IMultiValueConverter
    {
        /// <summary>
        /// With "BatchAlarm", any true value gives true; for example, {false, true} yields true. An
        /// empty array or any other parameter gives false. A null parameter, or a value that is not
        /// a bool, also gives false through the catch.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Count() > 0 && !string.IsNullOrWhiteSpace(parameter.ToString()))
                {
                    switch (parameter.ToString())
                    {
                        case "BatchAlarm":
                            bool[] booleans= values.Select(v => (bool)v).ToArray();
                            if (booleans.Count(s => s) > 0)
                                return true;
                            else
                                return false;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null; no value is converted back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

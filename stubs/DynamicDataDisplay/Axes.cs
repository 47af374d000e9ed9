// Stand-in for the DynamicDataDisplay chart library (not served by any registry): axes that keep
// their step and time conversion and draw nothing.
using System;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class AxisBase : System.Windows.FrameworkElement
    {
        public double FixedStep { get; set; }
    }

    /// <summary>
    /// Maps a TimeSpan to a double linearly: min at minTime, max at maxTime (seconds until set).
    /// </summary>
    public class HorizontalTimeSpanAxis : AxisBase
    {
        private double min = 0, max = 1;
        private TimeSpan minTime = TimeSpan.Zero, maxTime = TimeSpan.FromSeconds(1);

        public void SetConversion(double min, TimeSpan minTime, double max, TimeSpan maxTime)
        {
            this.min = min;
            this.minTime = minTime;
            this.max = max;
            this.maxTime = maxTime;
        }

        public double ConvertToDouble(TimeSpan value)
        {
            return min + (value - minTime).Ticks * (max - min) / (maxTime - minTime).Ticks;
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public class VerticalIntegerAxis : AxisBase
    {
    }
}

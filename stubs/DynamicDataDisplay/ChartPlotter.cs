// Stand-in for the DynamicDataDisplay chart library (not served by any registry): the plotters
// hold their axes and graphs and draw nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace Microsoft.Research.DynamicDataDisplay
{
    [ContentProperty("Children")]
    public class ChartPlotter : Control
    {
        public Collection<object> Children { get; } = new Collection<object>();
        public AxisBase MainHorizontalAxis { get; set; }
        public AxisBase MainVerticalAxis { get; set; }
        public Viewport2D Viewport { get; } = new Viewport2D();
    }

    public class TimeChartPlotter : ChartPlotter
    {
    }

    /// <summary>
    /// Draws nothing, so there is nothing to fit.
    /// </summary>
    public class Viewport2D
    {
        public void FitToView()
        {
        }
    }

    public class LineGraph : System.Windows.FrameworkElement
    {
        public double StrokeThickness { get; set; }
        public Pen LinePen { get; set; }
        public object DataSource { get; set; }
    }
}

/*
 * Builds the screen at construction from the lines in MonitorSetting.screenScales. Each line gets
 * a single-column grid holding a work-order list above a mixer chart, and both controls receive
 * that line's broker settings.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using ScreenMonitor.Common;
using ScreenMonitor.MModule.cControl;

namespace ScreenMonitor
{
    /// <summary>
    /// One column for each line of ScaleSetting.xml's ScreenScales: the line's work-order list over
    /// its mixer chart.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // With no configured lines the window stays empty.
            if (MonitorSetting.screenScales.scalesMQTTList == null)
                return;
            foreach (ScreenScalesMQTT line in MonitorSetting.screenScales.scalesMQTTList)
            {
                int lineNo;
                // A line text that does not parse leaves lineNo at 0 and does not throw.
                int.TryParse(line.line, out lineNo);
                UniformGrid column = new UniformGrid { Columns = 1 };
                column.Children.Add(new ucWorkOrderList { LineNo = lineNo, IP = line.IP, port = line.port, uid = line.uid, pwd = line.pwd, SubTopic = line.SubTopic, format = line.format });
                column.Children.Add(new ucMixerChart { LineNo = lineNo, IP = line.IP, port = line.port, uid = line.uid, pwd = line.pwd, SubTopic = line.SubTopic, format = line.format });
                Lines.Children.Add(column);
            }
        }
    }
}

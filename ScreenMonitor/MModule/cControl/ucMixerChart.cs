/*
 * Plots live mixer readings for one production line as rolling curves in two time-axis charts. The
 * control opens two MQTT clients on topics built from LineNo. One stream carries the latest
 * current, power, pressure, speed and temperature readings, which are stored under a lock in a
 * single shared object. The other carries work-order and batch updates, and each of those messages
 * queues AnimatedPlot on the dispatcher. AnimatedPlot samples the stored readings as one new
 * point, keeps a sliding window of at most ChartXYMaximum[0]+1 points, and rebuilds every series
 * from it, resetting history and axes whenever the batch or work order changes.
 */
using Microsoft.Research.DynamicDataDisplay.DataSources;
using MonitorJsonFormat;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ScreenMonitor.MModule.cControl
{
    /// <summary>
    /// ucMixerChart.xaml 的交互逻辑
    /// </summary>
    public partial class ucMixerChart : UserControl
    {
        /// <summary>
        /// 线号
        /// </summary>
        public int LineNo
        {
            // Read in OnApplyTemplate, where it is formatted into both MQTT topic strings; no
            // change callback is registered, so a later change does not affect clients already
            // built.
            get { return (int)GetValue(LineNoProperty); }
            set { SetValue(LineNoProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LineNo.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LineNoProperty =
            DependencyProperty.Register("LineNo", typeof(int), typeof(ucMixerChart), new PropertyMetadata(0));

        /// <summary>
        /// IP, port, uid and pwd are copied into the ClientOptions of both MQTT clients when
        /// OnApplyTemplate runs, so they must be set before the template is applied.
        /// </summary>
        public string IP
        {
            get { return (string)GetValue(IPProperty); }
            set { SetValue(IPProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IP.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IPProperty =
            DependencyProperty.Register("IP", typeof(string), typeof(ucMixerChart), new PropertyMetadata(string.Empty));

        public int port
        {
            get { return (int)GetValue(portProperty); }
            set { SetValue(portProperty, value); }
        }

        public static readonly DependencyProperty portProperty =
            DependencyProperty.Register("port", typeof(int), typeof(ucMixerChart), new PropertyMetadata(0));

        public string pwd
        {
            get { return (string)GetValue(pwdProperty); }
            set { SetValue(pwdProperty, value); }
        }

        public static readonly DependencyProperty pwdProperty =
            DependencyProperty.Register("pwd", typeof(string), typeof(ucMixerChart), new PropertyMetadata(string.Empty));

        public string uid
        {
            get { return (string)GetValue(uidProperty); }
            set { SetValue(uidProperty, value); }
        }

        public static readonly DependencyProperty uidProperty =
            DependencyProperty.Register("uid", typeof(string), typeof(ucMixerChart), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Assigned twice in OnApplyTemplate; after it runs this field refers to the client for the
        /// ProcessRealTime topic.
        /// </summary>
        ICMQTT.ICClient icmqttRealTime;

        public string SubTopic
        {
            get { return (string)GetValue(SubTopicProperty); }
            set { SetValue(SubTopicProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SubTopic.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SubTopicProperty =
            DependencyProperty.Register("SubTopic", typeof(string), typeof(ucMixerChart), new PropertyMetadata(string.Empty));

        public string format
        {
            get { return (string)GetValue(formatProperty); }
            set { SetValue(formatProperty, value); }
        }

        public static readonly DependencyProperty formatProperty =
            DependencyProperty.Register("format", typeof(string), typeof(ucMixerChart), new PropertyMetadata(string.Empty));

        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// 第一条线
        /// </summary>
        private List<MixerRealTimeParameterNotify> listmixerParams = new List<MixerRealTimeParameterNotify>();
        /// <summary>
        /// One data source per plotted reading; AnimatedPlot refills each from the whole of
        /// listmixerParams, and UserControl_Loaded maps each to a different property.
        /// </summary>
        private ObservableDataSource<MixerRealTimeParameterNotify> pCurrent = new ObservableDataSource<MixerRealTimeParameterNotify>();
        private ObservableDataSource<MixerRealTimeParameterNotify> pPower = new ObservableDataSource<MixerRealTimeParameterNotify>();
        private ObservableDataSource<MixerRealTimeParameterNotify> pPressure = new ObservableDataSource<MixerRealTimeParameterNotify>();
        private ObservableDataSource<MixerRealTimeParameterNotify> pSpeed = new ObservableDataSource<MixerRealTimeParameterNotify>();
        private ObservableDataSource<MixerRealTimeParameterNotify> pTemperature = new ObservableDataSource<MixerRealTimeParameterNotify>();
        /// <summary>
        /// These four sources hold only extent markers drawn with zero stroke, so they stay
        /// invisible but widen the bounds FitToView fits to: pYMax and pY2Max fix vertical ranges,
        /// pXMax and pX2Max the end of the time window.
        /// </summary>
        private ObservableDataSource<MixerRealTimeParameterNotify> pYMax = new ObservableDataSource<MixerRealTimeParameterNotify>();
        private ObservableDataSource<MixerRealTimeParameterNotify> pXMax = new ObservableDataSource<MixerRealTimeParameterNotify>();
        private ObservableDataSource<MixerRealTimeParameterNotify> pY2Max = new ObservableDataSource<MixerRealTimeParameterNotify>();
        private ObservableDataSource<MixerRealTimeParameterNotify> pX2Max = new ObservableDataSource<MixerRealTimeParameterNotify>();
        /// <summary>
        /// 最后一个实时参数
        /// </summary>
        private MixerRealTimeParameterNotify realTimeParameterNotify = new MixerRealTimeParameterNotify();
        /// <summary>
        /// Latest work-order message, written by the CurrentProductions handler and compared by
        /// AnimatedPlot with CurrentBatch and WorkOrderNo to detect a new batch.
        /// </summary>
        private MixerWorkOrderNotify mixerWorkOrderNotify = new MixerWorkOrderNotify();
        /// <summary>
        /// Index 0 is the time window in seconds and the history cap, 1 and 2 the tops of the two
        /// vertical markers, 3 the step of both time axes, 4 and 5 the vertical axis steps; every
        /// reader checks Count() first, but with six elements the fallbacks are never taken.
        /// </summary>
        private int[] ChartXYMaximum = new int[6] { 480, 110, 150, 1, 30, 30 };
        /// <summary>
        /// 曲线序号
        /// </summary>
        private int sort = 0;
        /// <summary>
        /// CurrentBatch and WorkOrderNo record which batch the plotted history belongs to; 0 and
        /// empty mean no history is drawn.
        /// </summary>
        private int CurrentBatch = 0;
        private string WorkOrderNo = string.Empty;
        public ucMixerChart()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds each data source to its line graph and mapping and seeds the extent markers;
        /// AppendAsync queues those points on the dispatcher, so they arrive after this handler
        /// returns. The reading series stay empty until AnimatedPlot fills them.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With the array above, both time axes step by 1 and both vertical axes by 30.
                TimeSpanAxis.FixedStep = ChartXYMaximum.Count() > 3 ? ChartXYMaximum[3] : 1;
                TimeSpanAxis1.FixedStep = ChartXYMaximum.Count() > 3 ? ChartXYMaximum[3] : 1;
                VerticalTimeSpanAxis1.FixedStep = ChartXYMaximum.Count() > 4 ? ChartXYMaximum[4] : 20;
                VerticalTimeSpanAxis.FixedStep = ChartXYMaximum.Count() > 5 ? ChartXYMaximum[5] : 20;
                // Y-only mapping: the two points at 0 and 110 span the vertical range kept in view
                // when the plotter is fitted.
                pYMax.SetYMapping(Y => Y.OrderRank);
                // 起点坐标
                pYMax.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new TimeSpan(0) });
                // 添加终点，这个非常重要
                pYMax.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = ChartXYMaximum.Count() > 1 ? ChartXYMaximum[1] : 200, OrderRankTimeSpan = new TimeSpan(0) });
                lineGraphMaxY.StrokeThickness = 0;
                lineGraphMaxY.DataSource = pYMax;
                pY2Max.SetYMapping(Y => Y.OrderRank);
                // 起点坐标
                pY2Max.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new TimeSpan(0) });
                // 添加终点，这个非常重要
                pY2Max.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = ChartXYMaximum.Count() > 2 ? ChartXYMaximum[2] : 600, OrderRankTimeSpan = new TimeSpan(0) });
                lineGraphMaxY2.StrokeThickness = 0;
                lineGraphMaxY2.DataSource = pY2Max;
                // A single point at 480 s marks the right end of the time window for the
                // TimeSpanAxis1 group; pX2Max below does the same for TimeSpanAxis.
                pXMax.SetXMapping(X => TimeSpanAxis1.ConvertToDouble(X.OrderRankTimeSpan));
                pXMax.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300) });
                lineGraphMaxX.StrokeThickness = 0;
                lineGraphMaxX.DataSource = pXMax;
                pX2Max.SetXMapping(X => TimeSpanAxis.ConvertToDouble(X.OrderRankTimeSpan));
                pX2Max.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300) });
                lineGraphMaxX2.StrokeThickness = 0;
                lineGraphMaxX2.DataSource = pX2Max;
                // Current and power use TimeSpanAxis while pressure, speed and temperature use
                // TimeSpanAxis1, so each group follows its own axis conversion, which AnimatedPlot
                // changes before re-appending all points.
                pCurrent.SetXYMapping(p => new Point(TimeSpanAxis.ConvertToDouble(p.OrderRankTimeSpan), p.ActCurrent));
                lineGraphCurrent.LinePen = new Pen(new SolidColorBrush(Color.FromRgb(255, 60, 157)), 1.5);
                lineGraphCurrent.DataSource = pCurrent;
                pPower.SetXYMapping(p => new Point(TimeSpanAxis.ConvertToDouble(p.OrderRankTimeSpan), p.ActPower));
                lineGraphPower.LinePen = new Pen(new SolidColorBrush(Color.FromRgb(102, 255, 255)), 1.5);
                lineGraphPower.DataSource = pPower;
                pPressure.SetXYMapping(p => new Point(TimeSpanAxis1.ConvertToDouble(p.OrderRankTimeSpan), p.ActPressure));
                lineGraphPressure.LinePen = new Pen(new SolidColorBrush(Color.FromRgb(0, 51, 255)), 1.5);
                lineGraphPressure.DataSource = pPressure;
                pSpeed.SetXYMapping(p => new Point(TimeSpanAxis1.ConvertToDouble(p.OrderRankTimeSpan), p.ActSpeed));
                lineGraphSpeed.LinePen = new Pen(new SolidColorBrush(Color.FromRgb(51, 255, 51)), 1.5);
                lineGraphSpeed.DataSource = pSpeed;
                pTemperature.SetXYMapping(p => new Point(TimeSpanAxis1.ConvertToDouble(p.OrderRankTimeSpan), p.ActTemp));
                lineGraphTemperature.LinePen = new Pen(new SolidColorBrush(Colors.Red), 1.5);
                lineGraphTemperature.DataSource = pTemperature;
            }
            catch (Exception ex)
            {
                // An exception stops the wiring at that step; the remaining steps are skipped and
                // the error is only logged.
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Outside the designer, sets DataContext to the control so XAML can bind to its own
        /// properties, then builds the two MQTT clients. Each client is created in its own try, so
        /// a failure on the first topic still lets the second be built.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            try
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    DataContext = this;
                    try
                    {
                        // Work-order topic for this line; its messages go to
                        // icmqttSystem_MessageReceived_Mixer, which is what drives the plot. Each
                        // client gets a fresh GUID as its id.
                        icmqttRealTime = new ICMQTT.ICClient(new ICMQTT.ClientOptions() { clientId = Guid.NewGuid().ToString(), IP = IP, port = port, pwd = pwd, uid = uid }, string.Format("monitor/json/M/{0}/CurrentProductions", LineNo));
                        icmqttRealTime.MessageReceived += new ICMQTT.ICClient.AsyncCompleteEventHandler(icmqttSystem_MessageReceived_Mixer);
                        icmqttRealTime.Disconnected += new ICMQTT.ICClient.DisconnectedEventHandler(icmqttSystem_Disconnected);
                        icmqttRealTime.Connected += new ICMQTT.ICClient.DisconnectedEventHandler(icmqttSystem_Connected);
                    }
                    catch (Exception ex)
                    {
                        global::Common.Log.GetIns().WriteErrorLog(ex);
                    }
                    try
                    {
                        // Readings topic; its handler only stores values and never redraws.
                        icmqttRealTime = new ICMQTT.ICClient(new ICMQTT.ClientOptions() { clientId = Guid.NewGuid().ToString(), IP = IP, port = port, pwd = pwd, uid = uid }, string.Format("monitor/json/M/{0}/ProcessRealTime", LineNo));
                        icmqttRealTime.MessageReceived += new ICMQTT.ICClient.AsyncCompleteEventHandler(icmqttSystem_MessageReceived);
                        icmqttRealTime.Disconnected += new ICMQTT.ICClient.DisconnectedEventHandler(icmqttSystem_Disconnected);
                        icmqttRealTime.Connected += new ICMQTT.ICClient.DisconnectedEventHandler(icmqttSystem_Connected);
                    }
                    catch (Exception ex)
                    {
                        global::Common.Log.GetIns().WriteErrorLog(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Connection state changes have no effect on the chart.
        /// </summary>
        private void icmqttSystem_Connected()
        {
        }

        private void icmqttSystem_Disconnected()
        {
        }
        /// <summary>
        /// Runs on the dispatcher once per work-order message and adds exactly one point per call.
        /// With a work order and a positive batch it extends or restarts the history and redraws;
        /// otherwise it clears the chart once, and later idle calls find an empty list and do
        /// nothing.
        /// </summary>
        private void AnimatedPlot(object sender, EventArgs e)
        {
            try
            {
                // run code to update the data displayed
                if (mixerWorkOrderNotify.WorkOrderNo != "" && mixerWorkOrderNotify.CurrentBatch > 0)
                {
                    // A new batch number or work order starts a fresh curve. On the first call
                    // CurrentBatch is 0, so any positive batch takes this path; a null work-order
                    // number also passes the test above, since only "" is excluded, and differs
                    // from the stored string.Empty.
                    if (mixerWorkOrderNotify.CurrentBatch != CurrentBatch || mixerWorkOrderNotify.WorkOrderNo != WorkOrderNo)
                    {
                        sort = 0;
                        // Markers are cleared before being re-added so each source holds a single
                        // end point.
                        pXMax.Collection.Clear();
                        pX2Max.Collection.Clear();
                        pXMax.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300) });
                        pX2Max.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300) });
                        listmixerParams.Clear();
                        // Each axis maps 0 to a zero TimeSpan and 1 to the window end (480 s),
                        // the time of the marker that AppendAsync may add only later.
                        TimeSpanAxis.SetConversion(0, new TimeSpan(0), 1, new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300));
                        TimeSpanAxis1.SetConversion(0, new TimeSpan(0), 1, new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300));
                        CurrentBatch = mixerWorkOrderNotify.CurrentBatch;
                        WorkOrderNo = mixerWorkOrderNotify.WorkOrderNo;
                    }
                    // The cap is checked before the add, so the list settles at 481 points: at 481
                    // one is removed, then the new point brings it back to 481, and the window
                    // slides one second per call.
                    if (listmixerParams.Count > (ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300))
                    {
                        listmixerParams.RemoveAt(0);
                    }
                    // OrderRank takes sort before the increment and the time takes it after,
                    // so point n sits at n+1 seconds (the first point is at 1 s). Each point
                    // is one second apart no matter how much real time passed between
                    // work-order messages.
                    // The readings are taken under the lock that the real-time handler
                    // holds while it stores a message, so a point never mixes two messages.
                    MixerRealTimeParameterNotify newp;
                    lock (realTimeParameterNotify)
                    {
                        newp = new MixerRealTimeParameterNotify()
                        {
                            OrderRank = sort++,
                            OrderRankTimeSpan = new System.TimeSpan(0, 0, sort),
                            ActCurrent = realTimeParameterNotify.ActCurrent,
                            ActPower = realTimeParameterNotify.ActPower,
                            ActPressure = realTimeParameterNotify.ActPressure,
                            ActSpeed = realTimeParameterNotify.ActSpeed,
                            ActTemp = realTimeParameterNotify.ActTemp
                        };
                    }
                    // Every series is rebuilt from the full list rather than appended to, so
                    // points dropped from the front also leave the chart.
                    listmixerParams.Add(newp);
                    pCurrent.Collection.Clear();
                    pPower.Collection.Clear();
                    pPressure.Collection.Clear();
                    pSpeed.Collection.Clear();
                    pTemperature.Collection.Clear();

                    pCurrent.AppendMany(listmixerParams);
                    pPower.AppendMany(listmixerParams);
                    pPressure.AppendMany(listmixerParams);
                    pSpeed.AppendMany(listmixerParams);
                    pTemperature.AppendMany(listmixerParams);
                    if (listmixerParams.Count > 0)
                    {
                        // From the 481st call of a batch the window slides: the fixed end markers
                        // are removed and both axes map 0..1 to the first and last sample times,
                        // e.g. 1 s..481 s on that call, then 2 s..482 s on the next. The markers
                        // stay cleared until the next reset.
                        if (listmixerParams.Count > (ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300))
                        {
                            pXMax.Collection.Clear();
                            pX2Max.Collection.Clear();
                            TimeSpanAxis.SetConversion(0, listmixerParams.FirstOrDefault().OrderRankTimeSpan, 1, listmixerParams.LastOrDefault().OrderRankTimeSpan);
                            TimeSpanAxis1.SetConversion(0, listmixerParams.FirstOrDefault().OrderRankTimeSpan, 1, listmixerParams.LastOrDefault().OrderRankTimeSpan);
                        }
                    }
                    // Refits both plotters to their data bounds, which include the invisible
                    // markers while they are present.
                    plotter.Viewport.FitToView();
                    plotter2.Viewport.FitToView();
                }
                else
                {
                    // Leaving a work order clears the chart only if it still holds data, so
                    // repeated idle messages do no work.
                    if (listmixerParams.Count > 0)
                    {
                        CurrentBatch = 0;
                        WorkOrderNo = string.Empty;
                        sort = 0;
                        listmixerParams.Clear();
                        pCurrent.Collection.Clear();
                        pPower.Collection.Clear();
                        pPressure.Collection.Clear();
                        pSpeed.Collection.Clear();
                        pTemperature.Collection.Clear();

                        // The list was cleared above, so these calls add nothing and the series
                        // stay empty.
                        pCurrent.AppendMany(listmixerParams);
                        pPower.AppendMany(listmixerParams);
                        pPressure.AppendMany(listmixerParams);
                        pSpeed.AppendMany(listmixerParams);
                        pTemperature.AppendMany(listmixerParams);

                        // Restores the fixed 480 s markers and axis conversions so the next batch
                        // starts from the same empty window.
                        pXMax.Collection.Clear();
                        pX2Max.Collection.Clear();
                        // 起点坐标
                        pXMax.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300) });
                        // 添加终点，这个非常重要
                        pX2Max.AppendAsync(Dispatcher, new MixerRealTimeParameterNotify() { OrderRank = 0, OrderRankTimeSpan = new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300) });
                        TimeSpanAxis.SetConversion(0, new TimeSpan(0), 1, new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300));
                        TimeSpanAxis1.SetConversion(0, new TimeSpan(0), 1, new System.TimeSpan(0, 0, ChartXYMaximum.Count() > 0 ? ChartXYMaximum[0] : 300));
                        plotter.Viewport.FitToView();
                        plotter2.Viewport.FitToView();
                    }
                }
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 实时生产信息
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttSystem_MessageReceived(string SubMsg)
        {
            // Only stores the newest readings; nothing is drawn until the next work-order message
            // runs AnimatedPlot, so readings arriving between two work-order messages are
            // overwritten without being sampled.
            try
            {
                // 将指定的 JSON 反序列化为对象
                JsonSerializer js = new JsonSerializer();
                StringReader msr = new StringReader(SubMsg);
                // Malformed JSON makes Deserialize throw; the catch logs it and the stored
                // readings stay as they were.
                MixerMonitor p = js.Deserialize<MixerMonitor>(new JsonTextReader(msr));
                // A payload that deserializes to null leaves the previous readings in place.
                if (null != p)
                lock (realTimeParameterNotify)
                {
                    // Set points and times are stored too, but AnimatedPlot copies only the five
                    // actual readings. The shared lock works because the locked object is only
                    // mutated, never replaced.
                    realTimeParameterNotify.SetTemp = p.SetTemp;
                    realTimeParameterNotify.ActTemp = p.ActTemp;
                    realTimeParameterNotify.SetPressure = p.SetPressure;
                    realTimeParameterNotify.ActPressure = p.ActPressure;
                    realTimeParameterNotify.SetSpeed = p.SetSpeed;
                    realTimeParameterNotify.ActSpeed = p.ActSpeed;
                    realTimeParameterNotify.SetTime = p.SetTime;
                    realTimeParameterNotify.ActTime = p.ActTime;
                    realTimeParameterNotify.ActCurrent = p.ActCurrent;
                    realTimeParameterNotify.ActPower = p.ActPower;
                }
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 密炼机工单下发
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttSystem_MessageReceived_Mixer(string SubMsg)
        {
            // Copies the work-order fields without a lock, then queues AnimatedPlot on the
            // dispatcher, so each valid message yields one chart step on the dispatcher's thread.
            try
            {
                // 将指定的 JSON 反序列化为对象
                JsonSerializer js = new JsonSerializer();
                StringReader msr = new StringReader(SubMsg);
                RubberModel p = js.Deserialize<RubberModel>(new JsonTextReader(msr));
                // A null result skips both the update and the plot step.
                if (null != p)
                {
                    mixerWorkOrderNotify.WorkOrderNo = p.WorkOrderNo;
                    mixerWorkOrderNotify.Batch = p.Batch;
                    mixerWorkOrderNotify.CurrentBatch = p.CurrentBatch;
                    mixerWorkOrderNotify.FormulaName = p.FormulaName;
                    mixerWorkOrderNotify.FormulaNo = p.FormulaNo;
                    // BeginInvoke does not wait; when messages arrive quickly each queues its own
                    // call, and each call reads whatever work order is stored when it runs.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.AnimatedPlot(null, null);
                    }));
                }
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
    }
}

/*
 * Shows a work-order schedule in a data grid and refreshes it from MQTT messages. The line number
 * and connection details are dependency properties that are read once, when the template is
 * applied; at that point the client is created for a topic built from LineNo. Each received
 * message is parsed as a JSON array of work orders on the thread that raised the event. The bound
 * collection is then cleared and refilled on the grid's dispatcher. Errors while creating the
 * client or handling a message are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.ObjectModel;
using MonitorJsonFormat;
using Newtonsoft.Json;
using ICMQTT;

namespace ScreenMonitor.MModule.cControl
{
    /// <summary>
    /// ucWorkOrderList.xaml 的交互逻辑
    /// </summary>
    public partial class ucWorkOrderList : UserControl
    {
        public ucWorkOrderList()
        {
            InitializeComponent();
        }



        // Using a DependencyProperty as the backing store for LineNo.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LineNoProperty =
            DependencyProperty.Register("LineNo", typeof(int), typeof(ucWorkOrderList), new UIPropertyMetadata(0));

        /// <summary>
        /// Line number inserted into the subscription topic; defaults to 0, and in this class it is
        /// read only in OnApplyTemplate, so later changes do not alter the subscription.
        /// </summary>
        public int LineNo
        {            
            get { return (int)GetValue(LineNoProperty); }
            set { SetValue(LineNoProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IP.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IPProperty =
            DependencyProperty.Register("IP", typeof(string), typeof(ucWorkOrderList), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Broker address passed to the client; like port, pwd and uid it has to be set before the
        /// template is applied to take effect.
        /// </summary>
        public string IP
        {            
            get { return (string)GetValue(IPProperty); }
            set { SetValue(IPProperty, value); }
        }

        // Using a DependencyProperty as the backing store for port.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty portProperty =
            DependencyProperty.Register("port", typeof(int), typeof(ucWorkOrderList), new PropertyMetadata(0));

        public int port
        {            
            get { return (int)GetValue(portProperty); }
            set { SetValue(portProperty, value); }
        }

        // Using a DependencyProperty as the backing store for pwd.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty pwdProperty =
            DependencyProperty.Register("pwd", typeof(string), typeof(ucWorkOrderList), new PropertyMetadata(string.Empty));

        public string pwd
        {            
            get { return (string)GetValue(pwdProperty); }
            set { SetValue(pwdProperty, value); }
        }

        // Using a DependencyProperty as the backing store for uid.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty uidProperty =
            DependencyProperty.Register("uid", typeof(string), typeof(ucWorkOrderList), new PropertyMetadata(string.Empty));

        public string uid
        {            
            get { return (string)GetValue(uidProperty); }
            set { SetValue(uidProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SubTopic.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SubTopicProperty =
            DependencyProperty.Register("SubTopic", typeof(string), typeof(ucWorkOrderList), new PropertyMetadata(string.Empty));

        public string SubTopic
        {            
            get { return (string)GetValue(SubTopicProperty); }
            set { SetValue(SubTopicProperty, value); }
        }

        // Using a DependencyProperty as the backing store for format.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty formatProperty =
            DependencyProperty.Register("format", typeof(string), typeof(ucWorkOrderList), new PropertyMetadata(string.Empty));

        public string format
        {            
            get { return (string)GetValue(formatProperty); }
            set { SetValue(formatProperty, value); }
        }

        #region
        /// <summary>
        /// Created in OnApplyTemplate; stays null in design mode or when construction throws.
        /// </summary>
        ICMQTT.ICClient icmqttRealTime;

        /// <summary>
        /// Rows bound to the grid; they are modified only inside dispatcher callbacks, so change
        /// notifications reach the grid on the UI thread.
        /// </summary>
        ObservableCollection<WorkOrderModel> ListWorkOrderModel = new ObservableCollection<WorkOrderModel>();

        #endregion


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Skipped in the designer so no broker connection is attempted while editing the XAML.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.dgWorkOrderlist.DataContext = ListWorkOrderModel;
                try
                {
                    // A fresh GUID client id per control gives each instance its own MQTT
                    // identity; e.g. LineNo 3 gives the topic monitor/json/M/3/WoSchedule.
                    icmqttRealTime = new ICClient(new ClientOptions() { clientId = Guid.NewGuid().ToString(), IP = this.IP, port = this.port, pwd = this.pwd, uid = this.uid }, string.Format("monitor/json/M/{0}/WoSchedule", LineNo));
                    icmqttRealTime.MessageReceived += new ICClient.AsyncCompleteEventHandler(icmqttSystem_MessageReceived);

                    icmqttRealTime.Disconnected += new ICClient.DisconnectedEventHandler(icmqttSystem_Disconnected);
                    icmqttRealTime.Connected += new ICClient.DisconnectedEventHandler(icmqttSystem_Connected);

                }
                catch (Exception ex)
                {
                    global::Common.Log.GetIns().WriteErrorLog(ex);
                }
            }
        }



        private void icmqttSystem_Connected()
        {

        }

        private void icmqttSystem_Disconnected()
        {

        }

        /// <summary>
        /// Parsing runs on the event's thread; only the collection update is marshalled to the UI
        /// thread.
        /// </summary>
        private void icmqttSystem_MessageReceived(string SubMsg)
        {
            try
            {
                
                //如何解析成 实体类
                //反序列化成实体
                JsonSerializer serializer = new JsonSerializer();
                System.IO.StringReader stringReader = new System.IO.StringReader(SubMsg);
                // A JSON null payload gives null and an empty array gives an empty list, and both
                // end with an empty grid; malformed JSON throws here, before dispatch, so the grid
                // keeps its previous rows.
                List<WorkOrderModel> WorkOrderModels = serializer.Deserialize<List<WorkOrderModel>>(new JsonTextReader(stringReader));
                // BeginInvoke queues the update without waiting, so the outer catch cannot see
                // errors raised inside the queued action, which therefore has its own try.
                this.dgWorkOrderlist.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Clearing first means each message replaces the whole schedule rather
                        // than merging with earlier rows.
                        ListWorkOrderModel.Clear();
                        if (WorkOrderModels != null && WorkOrderModels.Count > 0)
                        {
                            foreach (var item in WorkOrderModels)
                            {
                                // Each row is copied into a new instance field by field; any field
                                // not copied here keeps its default in the grid.
                                WorkOrderModel work = new WorkOrderModel();                                
                                work.SerialNo = item.SerialNo;
                                work.WorkOrderNo = item.WorkOrderNo;
                                work.OrderState = item.OrderState;
                                work.Batch = item.Batch;
                                work.TargetBatch = item.TargetBatch;
                                work.OrderWeight = item.OrderWeight;
                                work.FinishWeight = item.FinishWeight;
                                work.FormulaNo = item.FormulaNo;
                                work.FormulaName = item.FormulaName;
                                ListWorkOrderModel.Add(work);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // An exception partway through the loop leaves the rows added so far in
                        // the grid.
                        global::Common.Log.GetIns().WriteErrorLog(ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
    }
}

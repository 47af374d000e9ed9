/*
 * Drives one mixer controller over a ZJSession or OPC UA session. It loads a work order's steps
 * from the database, writes them to the controller, and runs bit handshakes for restart, run, end,
 * continue, cancel, data upload and two material calls. Connecting triggers
 * OpcuaSession_ConnectComplete, which builds the write groups and handshake objects and then the
 * subscriptions; their callbacks fill MixerProperty, MixerValveState, MixerRealTimeProcess and the
 * handshake values. A batch runs MixerStart, Ready(true), a rising Running point, ProcessWrite,
 * ProcessRun, step tracking, the data-upload save and NextFlagWrite. A background thread samples
 * live values about once a second for the chart and the database.
 */
using Common;
using ControllerDAL;
using ControllerLib.Business.Attribute;
using ControllerLib.MsgBox;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 密炼机类
    /// </summary>
    public class MixerEx : IDisposable
    {

        #region 成员
        /// <summary>
        /// Scratch list for the next log entry. Almost every method, including task and worker
        /// threads, assigns a new ArrayList here and adds its lines just before calling
        /// WriteReadmeLog.
        /// </summary>
        public ArrayList arrLog;

        /// <summary>
        /// Language tables, keyed by the name stored in systemConfig["Language"]. Each Hashtable
        /// maps a word code to display text, and UpdateShowProcessLanguage uses it to translate
        /// step and condition texts.
        /// </summary>
        public Dictionary<string, Hashtable> LanguageDic;

        /// <summary>
        /// Settings read by this class: connstring and DBIP build the database connection,
        /// HighMixerORBanburyMixer is copied into MixerValveState, and Language selects the table
        /// in LanguageDic. Each key is checked with ContainsKey before use.
        /// </summary>
        public Dictionary<string, string> systemConfig;

        /// <summary>
        /// Either a ZJSession or an OpcuaSession, chosen by OpcServer.CommType in the constructor.
        /// Every group, handshake and subscription in this class is created through this one
        /// session.
        /// </summary>
        public IOpcuaSession OpcuaSession;

        /// <summary>
        /// Subscription on the RealTime group. Its callback, DataChangeHandshakeSubscription,
        /// routes every changed point by ClientHandle into the models and handshake values.
        /// </summary>
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription;

        /// <summary>
        /// One subscription per chunk of at most 100 items of the Alarm group. The array length is
        /// the chunk count computed in InitAlarmSubscription.
        /// </summary>
        private IOpcuaSubscription[] OpcuaAlarmScalesSubscription;

        public IOpcuaConfig OPCConfig { get; set; }

        /// <summary>
        /// Point configuration. Its Groups are looked up by name (Ready, Reset, Process, NextFlag,
        /// RealTime, Alarm and one per handshake), and CommType selects the session, subscription
        /// and handshake classes.
        /// </summary>
        private Server OpcServer { get; set; }

        /// <summary>
        /// Group written by Ready, with every item set to the same bool. DountdownReady is its
        /// timeout partner.
        /// </summary>
        private IOpcuaGroup OpcGroupReady;

        private Dountdown DountdownReady;

        /// <summary>
        /// Group that Restart writes as all false before the restart handshake may begin.
        /// </summary>
        private IOpcuaGroup OpcGroupReset;

        /// <summary>
        /// Group holding the step set points. ProcessWrite fills its items by ServerHandle and
        /// writes all of them in one asynchronous call.
        /// </summary>
        public IOpcuaGroup OpcuaGroupProcess;

        /// <summary>
        /// Countdown for the step write; if it elapses before a successful completion, its handler
        /// resets the busy flag and writes again.
        /// </summary>
        public Dountdown DountdownProcess;

        /// <summary>
        /// Group that carries the next-flag number; every item receives the same value.
        /// </summary>
        private IOpcuaGroup OpcuaGroupNextFlag;

        private Dountdown DountdownNextFlag;

        /// <summary>
        /// PC-initiated handshakes. DeviceAction(0) starts each one, and their Start, Request,
        /// Receive and Complete values are fed from the RealTime subscription on handles 401 to
        /// 804.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeRestart;

        public IPCRequestHandshake PCRequestHandshakeProcessRun;

        public IPCRequestHandshake PCRequestHandshakeProcessEnd;

        public IPCRequestHandshake PCRequestHandshakeProcessContinue;

        public IPCRequestHandshake PCRequestHandshakeProcessCancel;

        /// <summary>
        /// Controller-initiated handshakes fed from handles 101-104, 201-204 and 301-304. Their
        /// completion events drive the report save, the material call events and the switching off
        /// of the receive bit.
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeDataUpload;

        public IPLCRepuestHandshake PLCRequestHandshakeHostCALL;

        public IPLCRepuestHandshake PLCRequestHandshakeRubberCALL;

        /// <summary>
        /// Lock object taken by DataChangeHandshakeSubscription, so two callbacks cannot interleave
        /// their updates of the shared models.
        /// </summary>
        private object HandshakeSubscription = new object();

        /// <summary>
        /// Pause window shown when the pause point turns true. Its continue, skip and cancel
        /// buttons call back into the three mixerPasuse handlers.
        /// </summary>
        private MixerPause mixerPasuse;

        /// <summary>
        /// Follows the Running point (handle 1). A change to true reloads the display steps and
        /// writes the step data to the controller.
        /// </summary>
        public HandshakeValue RunningHandshakeValue;

        /// <summary>
        /// Follows the pause point (handle 31). A change to true shows the pause window on its own
        /// thread.
        /// </summary>
        public HandshakeValue PauseHandshakeValue;

        /// <summary>
        /// Database access built in the constructor. It loads the work order steps, stores the
        /// periodic sample rows and stores the per-step report records.
        /// </summary>
        public WorkOrderProcess dboWorkOrderProcess;

        /// <summary>
        /// Work order in progress: header fields, MixerProcessModels loaded from the database, and
        /// ShowProcessModels used for display and for the report records.
        /// </summary>
        public Business.Model.MixerWorkOrderModel CurrentWorkOrder { get; set; }

        public MixerAttribute MixerProperty { get; set; }

        /// <summary>
        /// Live values from the controller. Its IntValueChange event is handled by
        /// MixerRealTimeProcess_IntValueChange, which marks steps done, running or waiting.
        /// </summary>
        public Business.Model.MixerProcessModel MixerRealTimeProcess { get; set; }

        public Business.Model.MixerValveModel MixerValveState { get; set; }

        /// <summary>
        /// Chart samples of the current batch, filled by ChartThread. The thread locks this list
        /// for each pass, so readers must lock the same list to see a consistent sequence.
        /// </summary>
        public List<Business.Model.MixerProcessModel> MixerProcessCharts { get; set; }

        /// <summary>
        /// Report templates, mapping a key to group, ID and name. OnMixerProcessParameter builds
        /// one record per display step for each key it recognises.
        /// </summary>
        public Dictionary<string, ProcessTypeRecordModel> ProcessTypeRecordAttributeTemp { get; set; }

        /// <summary>
        /// Batch mixing time from handle 19, scaled by DecimalDigit. Only the BatchMixingTime
        /// report rows read it.
        /// </summary>
        private decimal BatchMixingTime = default(decimal);

        /// <summary>
        /// 工艺写入
        /// </summary>
        public bool isProcessWrite = true;

        /// <summary>
        /// 下一次旗标写入
        /// </summary>
        private bool isNextFlagWrite = true;

        /// <summary>
        /// Cleared when the data-upload receive bit has been written. The polling worker stops once
        /// it is true again, either after SN reads 0 or after Dispose.
        /// </summary>
        private bool IsDataUploadSN = true;

        /// <summary>
        /// Busy flag for Ready. It is false from the start of a write until success or timeout, and
        /// while false further Ready calls only log and return.
        /// </summary>
        private bool IsReadyWrite = true;

        /// <summary>
        /// 线程创建
        /// </summary>
        private Thread ThreadRealChart;

        /// <summary>
        /// Converts the DataTable returned by GetWorkOrderMixerProcess into MixerProcessModel
        /// objects in GetWorkOrderProcess.
        /// </summary>
        Common.ConvertHelper<Business.Model.MixerProcessModel> chMixerProcessModel = new Common.ConvertHelper<Business.Model.MixerProcessModel>();

        #endregion

        #region 事件
        /// <summary>
        /// 单身上传数据事件
        /// </summary>
        /// <param name="MixerProperty"></param>
        public delegate void ScaleActionEventArgs(MixerAttribute MixerProperty);
        /// <summary>
        /// Raised from a background worker once SN reads 0 after the data-upload receive bit is on;
        /// handlers receive MixerProperty and run on that worker thread.
        /// </summary>
        public event ScaleActionEventArgs OnReceiveData;

        /// <summary>
        /// 主磅叫料事件
        /// </summary>
        public event ScaleActionEventArgs OnHostCALL;

        /// <summary>
        /// 胶料叫料事件
        /// </summary>
        public event ScaleActionEventArgs OnRubberCALL;

        /// <summary>
        /// 报警事件
        /// </summary>
        /// <param name="AlarmItems"></param>
        public delegate void MixerAlarmEventArgs(List<Item> AlarmItems);
        /// <summary>
        /// Raised once per alarm subscription callback with the items whose read succeeded. With
        /// several 100-item subscriptions, each raises its own list, and a list can be empty.
        /// </summary>
        public event MixerAlarmEventArgs OnAlarm;

        /// <summary>
        /// 工艺结束事件
        /// </summary>
        public event ScaleActionEventArgs OnRubberProcessEnd;

        #endregion

        #region 方法

        /// <summary>
        /// 构造初始化
        /// </summary>
        /// <param name="OPCConfig"></param>
        /// <param name="OpcServer"></param>
        public MixerEx(Dictionary<string, string> systemConfig, IOpcuaConfig OPCConfig, Server OpcServer, Dictionary<string, Hashtable> LanguageDic)
        {
            // A failure anywhere below is logged and the constructor returns normally, leaving the
            // fields that were not yet set at null.
            try
            {
                this.LanguageDic = LanguageDic;
                this.systemConfig = systemConfig;
                // Both keys are needed to build the connection string; string.Format fills the
                // connstring template with DBIP and 15. Without either key WorkOrderProcess is
                // built with its parameterless constructor.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    this.dboWorkOrderProcess = new WorkOrderProcess(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    this.dboWorkOrderProcess = new WorkOrderProcess();
                }
                // The models are created before the session, because the sampling thread and the
                // subscription callbacks read them as soon as they run.
                CurrentWorkOrder = new Business.Model.MixerWorkOrderModel();
                MixerProperty = new MixerAttribute();
                MixerValveState = new Business.Model.MixerValveModel();
                MixerProcessCharts = new List<Business.Model.MixerProcessModel>();
                ProcessTypeRecordAttributeTemp = new Dictionary<string, ProcessTypeRecordModel>();
                // InitProcessAttributeTemp is virtual, so an override runs here, before any
                // derived constructor body. It uses Dictionary.Add, which throws on a key that is
                // already present.
                InitProcessAttributeTemp();

                this.MixerRealTimeProcess = new Business.Model.MixerProcessModel();
                // Attached once, for the life of the object. The handler closes the step that ends
                // and starts the one that begins.
                MixerRealTimeProcess.IntValueChange += MixerRealTimeProcess_IntValueChange;
                this.OpcServer = OpcServer;
                this.OPCConfig = OPCConfig;
                // CommType 0 or 10 and above selects ZJSession here, and the ZJ subscription and
                // handshake classes in the Init methods; any other value selects the OPC UA
                // classes. Every Init method repeats this test, so a change to it must be made in
                // all of them.
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    //默认
                    this.OpcuaSession = new ZJSession(OPCConfig, OpcServer);
                    // ConnectComplete is attached before Create, so a completion raised during
                    // Create still reaches the handler.
                    this.OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                    this.OpcuaSession.Create();
                }
                else
                {
                    //Opcua
                    this.OpcuaSession = new OpcuaSession(OPCConfig, OpcServer, "Mixer");
                    this.OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                    this.OpcuaSession.Create();
                }
                // The sampling thread starts while the session may still be connecting. It reads
                // only model objects, which already exist at this point. As a background thread
                // it ends with the program.
                ThreadRealChart = new Thread(ChartThread) { IsBackground = true };//创建线程
                // The sampling thread starts while the session may still be connecting; it only
                // reads models that already exist.
                ThreadRealChart.Start();
                // The pause window gets MixerValveState. Its buttons call the three handlers
                // below, each of which acts only while MixerControlMode is true.
                mixerPasuse = new MixerPause(MixerValveState);
                mixerPasuse.ProcessContinue += mixerPasuse_ProcessContinue;
                mixerPasuse.ProcessSkip += mixerPasuse_ProcessSkip;
                mixerPasuse.ProcessCancel += mixerPasuse_ProcessCancel;
                // Optional setting, copied into the valve model only when present.
                if (systemConfig.ContainsKey("HighMixerORBanburyMixer"))
                {
                    MixerValveState.HighMixerORBanburyMixer = systemConfig["HighMixerORBanburyMixer"];
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// OPC 会话连接完成后初始化交握和订阅对像
        /// </summary>
        /// <param name="Status">此会话连接状态</param>
        private void OpcuaSession_ConnectComplete(bool Status)
        {
            // Status is not examined; groups and handshakes are built whatever it holds. A missing
            // group makes FirstOrDefault return null and the .Items access throw, so the steps
            // after it are skipped once the error is logged.
            try
            {
                // Both HandshakeValue objects are created before the RealTime subscription, whose
                // callback writes their SinglePoint on handles 1 and 31.
                PauseHandshakeValue = new HandshakeValue();
                PauseHandshakeValue.ValueChange += PauseHandshakeValue_ValueChange;

                RunningHandshakeValue = new HandshakeValue();
                RunningHandshakeValue.ValueChange += RunningHandshakeValue_ValueChange;

                //PC写入完成交握信号
                this.OpcGroupReady = OpcuaSession.CreateGroup(OpcServer.Groups.Where(g => g.Name == "Ready").FirstOrDefault().Items, "Ready");
                //PC写入完成交握信号写入成功监听
                OpcGroupReady.AsyncWriteComplete += OpcGroupReady_AsyncWriteComplete;
                //写入超时
                //PC写入完成交握信号写入超时倒计时功能初始化
                this.DountdownReady = new Dountdown(5);
                // When DountdownReady elapses, its handler resets IsReadyWrite and writes the same
                // Ready value again if the countdown carried one.
                DountdownReady.TimeElapsedComplete += DountdownReady_TimeElapsedComplete;

                //点位复归信号初始化
                this.OpcGroupReset = OpcuaSession.CreateGroup(OpcServer.Groups.Where(g => g.Name == "Reset").FirstOrDefault().Items, "Reset");
                //点位复归交握信号写入成功监听
                OpcGroupReset.AsyncWriteComplete += OpcGroupReset_AsyncWriteComplete;

                //初始化加载工艺 交握 订阅
                InitLoadProcess();
                // Each InitLoad method builds one group or handshake and attaches its completion
                // handlers. The call order among them does not matter, but all must finish before
                // the subscriptions.
                InitLoadNextFlag();
                InitLoadRestart();
                InitLoadProcessRun();
                InitLoadProcessContinue();
                InitLoadProcessCancel();
                InitLoadProcessEnd();
                InitLoadHandshakeDataUpload();
                InitLoadHandshakeHostCALL();
                InitLoadHandshakeRubberCALL();
                // The RealTime subscription is created only after every handshake object exists,
                // because its callback writes their handshakeValue fields directly and would hit
                // null fields otherwise.
                InitHandshakeSubscription();
                // Alarm subscriptions come last. They are independent of the handshake objects and
                // only raise OnAlarm.
                InitAlarmSubscription();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// Loops forever on a background thread. Each pass records one sample of
        /// MixerRealTimeProcess into MixerProcessCharts and, every SaveCurveInterval passes, stores
        /// a set of rows in the database. The inner catch logs a failed pass and the loop carries
        /// on.
        /// </summary>
        private void ChartThread(object obj)
        {
            try
            {
                // curBatch remembers which batch the chart holds, rank numbers the samples of that
                // batch, and curCount counts passes between database saves.
                int curCount = 0;
                int curBatch = 0;
                int rank = 0;
                while (true)
                {
                    try
                    {
                        lock (MixerProcessCharts)
                        {
                            // Sampling happens only while a work order with a batch number above 0
                            // is loaded; otherwise the chart and both counters are reset each
                            // pass.
                            if (CurrentWorkOrder.WorkOrderNo != "" && CurrentWorkOrder.CurrentBatch > 0)
                            {
                                // A new batch number starts a fresh chart; moving from batch 3 to
                                // batch 4 clears every point and restarts rank at 0.
                                if (CurrentWorkOrder.CurrentBatch != curBatch)
                                {
                                    rank = 0;
                                    curBatch = CurrentWorkOrder.CurrentBatch;
                                    MixerProcessCharts.Clear();
                                }
                                // The trim happens before the add, so the list holds up to XLength
                                // + 1 points. With XLength 3, a list of 4 drops its oldest point
                                // to 3 and then grows back to 4.
                                if (MixerProcessCharts.Count > Component.MachineAttribute.XLength)
                                {
                                    MixerProcessCharts.RemoveAt(0);
                                }
                                // rank++ hands its old value to OrderRank while the span uses the
                                // new one, so the first sample gets OrderRank 0 with a 1 s span
                                // and the second gets 1 with 2 s.
                                MixerProcessCharts.Add(new Business.Model.MixerProcessModel()
                                {
                                    OrderRank = rank++,
                                    OrderRankTimeSpan = new TimeSpan(0, 0, rank),
                                    ActualCurrent = MixerRealTimeProcess.ActualCurrent,
                                    ActualPower = MixerRealTimeProcess.ActualPower,
                                    ActualPressure = MixerRealTimeProcess.ActualPressure,
                                    ActualSpeed = MixerRealTimeProcess.ActualSpeed,
                                    ActualTemperature = MixerRealTimeProcess.ActualTemperature
                                });
                            }
                            else
                            {
                                MixerProcessCharts.Clear();
                                curBatch = 0;
                                rank = 0;
                            }
                            // curCount is tested before it is incremented, so with
                            // SaveCurveInterval 5 the first save comes on the sixth pass and later
                            // saves come every fifth pass. The save runs even with no batch
                            // loaded; AddProcessDataCollection checks that itself.
                            if (curCount >= Component.MachineAttribute.SaveCurveInterval)
                            {
                                curCount = 0;
                                //添加chart数据库
                                AddProcessDataCollection();
                            }
                            curCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                    }
                    // The sleep sets the sampling rate of about one pass per second. It runs
                    // outside the lock, so the chart list is free between passes.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 单身允许交握值改变
        /// </summary>
        /// <param name="AttributeIndex"></param>
        /// <param name="Value"></param>
        private void RunningHandshakeValue_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                // Only a change to true reloads and writes the steps; a change to false does
                // nothing here.
                if (Value)
                {
                    RefreshCurrentBatchProcess(true);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 密炼机暂停值改变
        /// </summary>
        /// <param name="AttributeIndex"></param>
        /// <param name="Value"></param>
        private void PauseHandshakeValue_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                if (Value)
                {
                    // Dispatcher.Invoke runs the block on the window's own thread, which WPF
                    // requires for setting Owner and calling Show. The subscription callback waits
                    // until the block has returned.
                    mixerPasuse.Dispatcher.Invoke(new System.Action(() =>
                    {
                        try
                        {
                            mixerPasuse.Owner = Application.Current.MainWindow;
                            mixerPasuse.Show();
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 刷新当前批次工艺
        /// </summary>
        /// <param name="isWriteProcess">是否下发工艺</param>
        public void RefreshCurrentBatchProcess(bool isWriteProcess)
        {
            try
            {
                // With true, a non-blank work order number, a step list and Batch above 0 are all
                // needed; if any is missing nothing happens. With false, only actual values and
                // states on the display list are cleared.
                if (isWriteProcess)
                {
                    if (!string.IsNullOrWhiteSpace(CurrentWorkOrder.WorkOrderNo) && CurrentWorkOrder.MixerProcessModels != null && CurrentWorkOrder.Batch > 0)
                    {
                        // AddShowProcess runs first so the new display entries are also reset.
                        // ProcessWrite goes last and works from MixerProcessModels, not from the
                        // display list.
                        AddShowProcess();
                        UpdateShowProcessMeteringState();
                        ProcessWrite();
                    }
                }
                else
                {
                    UpdateShowProcessMeteringState();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 更新显示工艺多语言
        /// </summary>
        public virtual void UpdateShowProcessLanguage()
        {
            try
            {
                // A Language setting and a matching table in LanguageDic are both required; if
                // either is missing, every text stays as loaded from the database.
                if (systemConfig.ContainsKey("Language") && LanguageDic != null && LanguageDic.ContainsKey(systemConfig["Language"]))
                {
                    Hashtable languageTable = LanguageDic[systemConfig["Language"]];
                    if (CurrentWorkOrder != null && CurrentWorkOrder.ShowProcessModels != null && CurrentWorkOrder.ShowProcessModels.Count > 0)
                    {
                        foreach (Business.Model.MixerProcessModel showItem in CurrentWorkOrder.ShowProcessModels)
                        {
                            // One log entry per display step, recording its word code before
                            // translation.
                            arrLog = new ArrayList();
                            arrLog.Add("多语言编号" + showItem.WordCode);
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                            // For ConfigCode IN1 the WordCode is a comma list and the texts are
                            // joined with no separator: "A,B" with both codes in the table gives
                            // text(A) followed by text(B). Codes not in the table are skipped, and
                            // if none is found the message ends up empty.
                            if (showItem.ConfigCode == "IN1")
                            {
                                //多个编号拼接
                                string[] wordCodes = showItem.WordCode.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                showItem.ProcessMassage = "";
                                foreach (string wordCode in wordCodes)
                                {
                                    if (languageTable.ContainsKey(wordCode))
                                    {
                                        showItem.ProcessMassage = showItem.ProcessMassage + languageTable[wordCode];
                                    }
                                }
                            }
                            else
                            {
                                // Any other ConfigCode takes one code; if it is not in the table,
                                // the message keeps its current text.
                                if (languageTable.ContainsKey(showItem.WordCode))
                                {
                                    showItem.ProcessMassage = languageTable[showItem.WordCode].ToString();
                                }
                                else
                                {
                                    showItem.ProcessMassage = showItem.ProcessMassage;
                                }
                            }
                            // Condition texts are translated only for steps whose Condition is
                            // above 0.
                            if (showItem.Condition > 0)
                            {
                                if (languageTable.ContainsKey(showItem.ConditionWordCode))
                                {
                                    showItem.ConditionMassage = languageTable[showItem.ConditionWordCode].ToString();
                                }
                                else
                                {
                                    showItem.ConditionMassage = showItem.ConditionMassage;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 重置显示工艺的实际值与计量状态
        /// </summary>
        private void UpdateShowProcessMeteringState()
        {
            try
            {
                // Every display entry gets zero actual values and WaitMetering. Start and end
                // times are left as they are.
                if (CurrentWorkOrder != null && CurrentWorkOrder.ShowProcessModels != null && CurrentWorkOrder.ShowProcessModels.Count > 0)
                {
                    foreach (Business.Model.MixerProcessModel showItem in CurrentWorkOrder.ShowProcessModels)
                    {
                        showItem.ActualCurrent = 0;
                        showItem.ActualMixingTime = 0;
                        showItem.ActualPower = 0;
                        showItem.ActualPressure = 0;
                        showItem.ActualSpeed = 0;
                        showItem.ActualTemperature = 0;
                        showItem.MeteringEnum = Enum.MeteringEnum.WaitMetering;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 添加显示工艺
        /// </summary>
        private void AddShowProcess()
        {
            try
            {
                // The same precondition as in RefreshCurrentBatchProcess. When it fails, the
                // display list is cleared instead of refilled.
                if (!string.IsNullOrWhiteSpace(CurrentWorkOrder.WorkOrderNo) && CurrentWorkOrder.MixerProcessModels != null && CurrentWorkOrder.Batch > 0)
                {
                    List<Business.Model.MixerProcessModel> showProcessModels = new List<Business.Model.MixerProcessModel>();
                    // Entries are copies ordered by SN, so display order follows SN rather than
                    // database order. Times and actual values are not copied and begin at their
                    // defaults.
                    foreach (Business.Model.MixerProcessModel processItem in CurrentWorkOrder.MixerProcessModels.OrderBy(sn => sn.SN))
                    {
                        showProcessModels.Add(new Business.Model.MixerProcessModel()
                        {
                            ArrDischargeScale = processItem.ArrDischargeScale,
                            Batch = processItem.Batch,
                            Condition = processItem.Condition,
                            ConfigCode = processItem.ConfigCode,
                            CurrentBatch = processItem.CurrentBatch,
                            D = processItem.D,
                            DischargeScale = processItem.DischargeScale,
                            DownTime = processItem.DownTime,
                            FinishBatch = processItem.FinishBatch,
                            FormulaName = processItem.FormulaName,
                            FormulaNo = processItem.FormulaNo,
                            HighLowSpeed = processItem.HighLowSpeed,
                            I = processItem.I,
                            IsLowMixer = processItem.IsLowMixer,
                            MaxRotatingSpeed = processItem.MaxRotatingSpeed,
                            MinRotatingSpeed = processItem.MinRotatingSpeed,
                            MixingTime = processItem.MixingTime,
                            P = processItem.P,
                            Pressure = processItem.Pressure,
                            ProcessMassage = processItem.ProcessMassage,
                            SN = processItem.SN,
                            Speed = processItem.Speed,
                            StepNo = processItem.StepNo,
                            Temperature = processItem.Temperature,
                            TippingBucketTime = processItem.TippingBucketTime,
                            Type = processItem.Type,
                            UpTime = processItem.UpTime,
                            WordCode = processItem.WordCode,
                            WorkOrderNo = processItem.WorkOrderNo,
                            ConditionWordCode = processItem.ConditionWordCode,
                            ConditionMassage = processItem.ConditionMassage,
                            HighLowSpeedWordCode = processItem.HighLowSpeedWordCode,
                            HighLowSpeedMassage = processItem.HighLowSpeedMassage,
                            MeteringEnum = Enum.MeteringEnum.WaitMetering
                        });
                    }
                    // The language pass runs between AddRangeNoRefresh and ResetRefresh, so the
                    // translated texts are set on the new entries before ResetRefresh is called.
                    CurrentWorkOrder.ShowProcessModels.AddRangeNoRefresh(showProcessModels);
                    UpdateShowProcessLanguage();
                    CurrentWorkOrder.ShowProcessModels.ResetRefresh();
                }
                else
                {
                    CurrentWorkOrder.ShowProcessModels.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #region 交握订阅

        /// <summary>   
        /// 初始化交握订阅
        /// </summary>
        private void InitHandshakeSubscription()
        {
            try
            {
                if (OpcServer != null)
                {
                    // Only the RealTime group is subscribed here. If it is missing or has no
                    // items, no subscription exists and none of the live models receive values.
                    Group OPCgroup = OpcServer.Groups.Where(n => n.Name == "RealTime").FirstOrDefault();
                    if (OPCgroup != null && OPCgroup.Items != null)
                    {
                        if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                        {
                            //密炼机交握订阅
                            OpcuaHandshakeScalesSubscription = new ZJSubscription(OpcuaSession, OPCgroup.Items,
                                "MixerRealTime", DataChangeHandshakeSubscription);
                        }
                        else
                        {
                            //Opcua连接密炼机交握订阅
                            OpcuaHandshakeScalesSubscription = new OpcuaSubscription(OpcuaSession, OPCgroup.Items,
                                "MixerRealTime", DataChangeHandshakeSubscription);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 交握订阅数据接收
        /// </summary>
        /// <param name="values">订阅点</param>
        /// <param name="requestHandle">请求句柄</param>
        public virtual void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            try
            {
                // The lock stops two callbacks from interleaving their updates. ChartThread and UI
                // readers read the models without taking it.
                lock (HandshakeSubscription)
                {
                    foreach (Item item in values)
                    {
                        // Items whose read failed are skipped, so the target keeps its previous
                        // value.
                        if (item.ResultID == false)
                        {
                            continue;
                        }
                        // ClientHandle selects the target: 0 to 2 are machine flags, 10 to 19
                        // numeric live values, 20 to 41 valve and mode bits, and the hundreds
                        // ranges handshake bits. Values are cast directly, so a point of another
                        // type throws, and the items after it in this callback are dropped once
                        // the error is logged.
                        switch (item.ClientHandle)
                        {
                            case 0:
                                MixerProperty.PLCError = (bool)item.Value;
                                break;
                            case 1:
                                MixerProperty.Running = (bool)item.Value;
                                // Setting SinglePoint feeds RunningHandshakeValue, whose
                                // ValueChange handler reloads and writes the steps on true.
                                RunningHandshakeValue.SinglePoint = ((bool)item.Value);
                                break;
                            case 2:
                                MixerProperty.Ready = (bool)item.Value;
                                break;
                            case 10:
                                // Byte 1 reads the value as a short and Byte 2 as an int; any
                                // other Byte leaves the field unchanged. Every numeric handle from
                                // 10 to 19 follows this rule.
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.SN = (short)item.Value;
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.SN = (int)item.Value;
                                }
                                break;
                            case 11:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.Type = (short)item.Value;
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.Type = (int)item.Value;
                                }
                                break;
                            case 12:
                                if (item.Byte == 1)
                                {
                                    // The raw value is divided by 10 to the power DecimalDigit as
                                    // a double, turned into a string and parsed back as decimal. A
                                    // raw 1234 with DecimalDigit 1 gives 123.4.
                                    MixerRealTimeProcess.ActualPressure =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualPressure =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 13:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.ActualSpeed =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualSpeed =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 14:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.ActualTemperature =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualTemperature =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 15:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.ActualCurrent =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualCurrent =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 16:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.ActualPower =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualPower =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 17:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.ActualMixingTime =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualMixingTime =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 18:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.ActualBatchMixingTime =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualBatchMixingTime =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 19:
                                if (item.Byte == 1)
                                {
                                    // Stored in a private field, not in MixerRealTimeProcess; only
                                    // the BatchMixingTime report rows read it.
                                    BatchMixingTime =
                                        decimal.Parse(((short)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    BatchMixingTime =
                                        decimal.Parse(((int)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            case 20:
                                MixerValveState.FeedingDoorOpenEnough = (bool)item.Value;
                                break;
                            case 21:
                                MixerValveState.FeedingDoorCloseEnough = (bool)item.Value;
                                break;
                            case 22:
                                MixerValveState.TopRamUpEnough = (bool)item.Value;
                                break;
                            case 23:
                                MixerValveState.TopRamMiddleEnough = (bool)item.Value;
                                break;
                            case 24:
                                MixerValveState.OpenDischargeDoorEnough = (bool)item.Value;
                                break;
                            case 25:
                                MixerValveState.CloseDischargeDoorEnough = (bool)item.Value;
                                break;
                            //自动
                            case 26:
                                // One bit sets both the valve model's control mode and
                                // MixerProperty.Auto. The pause window buttons act only while it
                                // is true.
                                MixerValveState.MixerControlMode = (bool)item.Value;
                                MixerProperty.Auto = (bool)item.Value;
                                break;
                            case 27:
                                MixerValveState.DischargeDoorLockEnough = (bool)item.Value;
                                break;
                            case 28:
                                MixerValveState.DischargeDoorUnLockEnough = (bool)item.Value;
                                break;
                            case 29:
                                MixerValveState.HostMotorStop = (bool)item.Value;
                                break;
                            case 30:
                                MixerValveState.HostMotorRun = (bool)item.Value;
                                break;
                            case 31:
                                MixerProperty.Pause = (bool)item.Value;
                                MixerValveState.MixerPause = (bool)item.Value;
                                // The same bit that marks the pause also feeds
                                // PauseHandshakeValue, which opens the pause window on true.
                                PauseHandshakeValue.SinglePoint = ((bool)item.Value);
                                break;
                            case 32:
                                MixerValveState.FeedingDoorOpen = (bool)item.Value;
                                break;
                            case 33:
                                MixerValveState.FeedingDoorClose = (bool)item.Value;
                                break;
                            case 34:
                                MixerValveState.TopRamUp = (bool)item.Value;
                                break;
                            case 35:
                                MixerValveState.TopRamDown = (bool)item.Value;
                                break;
                            case 36:
                                MixerValveState.OpenDischargeDoor = (bool)item.Value;
                                break;
                            case 37:
                                MixerValveState.CloseDischargeDoor = (bool)item.Value;
                                break;
                            case 38:
                                MixerValveState.DischargeDoorLock = (bool)item.Value;
                                break;
                            case 39:
                                MixerValveState.DischargeDoorUnLock = (bool)item.Value;
                                break;
                            case 40:
                                MixerValveState.ReverseOrFallen = (bool)item.Value;
                                break;
                            case 41:
                                MixerValveState.ExistLatch = (bool)item.Value;
                                break;
                            //密炼机数据上传交握PLC请求PC启动
                            case 101:
                                // Handles 101 to 104 fill the data-upload handshake values, which
                                // that handshake object reads to raise its events.
                                PLCRequestHandshakeDataUpload.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机数据上传交握PLC请求
                            case 102:
                                PLCRequestHandshakeDataUpload.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机数据上传交握PLC接收
                            case 103:
                                PLCRequestHandshakeDataUpload.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机数据上传交握PLC完成
                            case 104:
                                PLCRequestHandshakeDataUpload.handshakeValue.Complete = (bool)item.Value;
                                break;
                            //密炼机主磅叫料交握PLC请求PC启动
                            case 201:
                                // Handles 201 to 204 do the same for the host call handshake.
                                PLCRequestHandshakeHostCALL.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机主磅叫料交握PLC请求
                            case 202:
                                PLCRequestHandshakeHostCALL.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机主磅叫料交握PLC接收
                            case 203:
                                PLCRequestHandshakeHostCALL.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机主磅叫料交握PLC完成
                            case 204:
                                PLCRequestHandshakeHostCALL.handshakeValue.Complete = (bool)item.Value;
                                break;
                            //密炼机胶料叫料交握PLC请求PC启动
                            case 301:
                                // Handles 301 to 304 do the same for the rubber call handshake.
                                PLCRequestHandshakeRubberCALL.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机胶料叫料交握PLC请求
                            case 302:
                                PLCRequestHandshakeRubberCALL.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机胶料叫料交握PLC接收
                            case 303:
                                PLCRequestHandshakeRubberCALL.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机胶料叫料交握PLC完成
                            case 304:
                                PLCRequestHandshakeRubberCALL.handshakeValue.Complete = (bool)item.Value;
                                break;
                            //密炼机工艺启动交握允许
                            case 401:
                                // Handles 401 to 804 feed the five PC-initiated handshakes: run,
                                // restart, end, cancel and continue, in that order of hundreds.
                                PCRequestHandshakeProcessRun.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机工艺启动交握允许PC请求
                            case 402:
                                PCRequestHandshakeProcessRun.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机工艺启动交握允许PLC完成接受
                            case 403:
                                PCRequestHandshakeProcessRun.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机工艺启动交握允许PLC完成点复归
                            case 404:
                                PCRequestHandshakeProcessRun.handshakeValue.Complete = (bool)item.Value;
                                break;
                            //密炼机重启交握允许
                            case 501:
                                PCRequestHandshakeRestart.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机重启交握允许PC请求
                            case 502:
                                PCRequestHandshakeRestart.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机重启交握允许PLC完成接受
                            case 503:
                                PCRequestHandshakeRestart.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机重启交握允许PLC完成点复归
                            case 504:
                                PCRequestHandshakeRestart.handshakeValue.Complete = (bool)item.Value;
                                break;
                            //密炼机工艺结束交握允许
                            case 601:
                                PCRequestHandshakeProcessEnd.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机工艺结束交握允许PC请求
                            case 602:
                                PCRequestHandshakeProcessEnd.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机工艺结束交握允许PLC完成接受
                            case 603:
                                PCRequestHandshakeProcessEnd.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机工艺结束交握允许PLC完成点复归
                            case 604:
                                PCRequestHandshakeProcessEnd.handshakeValue.Complete = (bool)item.Value;
                                break;
                            //密炼机工艺取消交握允许
                            case 701:
                                PCRequestHandshakeProcessCancel.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机工艺取消交握允许PC请求
                            case 702:
                                PCRequestHandshakeProcessCancel.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机工艺取消交握允许PLC完成接受
                            case 703:
                                PCRequestHandshakeProcessCancel.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机工艺取消交握允许PLC完成点复归
                            case 704:
                                PCRequestHandshakeProcessCancel.handshakeValue.Complete = (bool)item.Value;
                                break;
                            //密炼机工艺继续交握允许
                            case 801:
                                PCRequestHandshakeProcessContinue.handshakeValue.Start = (bool)item.Value;
                                break;
                            //密炼机工艺继续交握允许PC请求
                            case 802:
                                PCRequestHandshakeProcessContinue.handshakeValue.Request = (bool)item.Value;
                                break;
                            //密炼机工艺继续交握允许PLC完成接受
                            case 803:
                                PCRequestHandshakeProcessContinue.handshakeValue.Receive = (bool)item.Value;
                                break;
                            //密炼机工艺继续交握允许PLC完成点复归
                            case 804:
                                PCRequestHandshakeProcessContinue.handshakeValue.Complete = (bool)item.Value;
                                break;
                            // Handles not listed are ignored.
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 报警订阅

        /// <summary>   
        /// 初始化报警订阅
        /// </summary>
        private void InitAlarmSubscription()
        {
            try
            {
                if (OpcServer != null)
                {
                    // Only the Alarm group with Num 1 is subscribed; other alarm groups in the
                    // configuration are not read here.
                    Group OPCgroup = OpcServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (OPCgroup != null && OPCgroup.Items != null)
                    {
                        int Count = 0;
                        if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                        {
                            Count = OPCgroup.Items.Count;
                        }
                        else
                        {
                            Count = 100;
                        }
                        //分成100个一组添加
                        List<List<Item>> ListItem = new List<List<Item>>();
                        int Temp = 100;
                        // Chunks of 100. With 250 items, i takes 0, 100 and 200, giving
                        // Take(100).Skip(0), Take(200).Skip(100) and Take(300).Skip(200), which
                        // are items 0-99, 100-199 and 200-249: three subscriptions.
                        for (int i = 0; i < OPCgroup.Items.Count; i += 100)
                        {
                            ListItem.Add(OPCgroup.Items.Take(Temp).Skip(i).ToList());
                            Temp += 100;
                        }
                        //分组订阅
                        OpcuaAlarmScalesSubscription = new IOpcuaSubscription[ListItem.Count()];
                        for (int i = 0; i < ListItem.Count(); i++)
                        {
                            if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                            {
                                //密炼机报警订阅
                                OpcuaAlarmScalesSubscription[i] = new ZJSubscription(OpcuaSession, ListItem[i],
                                    "Alarm", DataChangeAlarmSubscription);
                            }
                            else
                            {
                                //Opcua连接密炼机报警订阅
                                OpcuaAlarmScalesSubscription[i] = new OpcuaSubscription(OpcuaSession, ListItem[i],
                                    "Alarm", DataChangeAlarmSubscription);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 报警订阅数据接收
        /// </summary>
        /// <param name="values">订阅点</param>
        /// <param name="requestHandle">请求句柄</param>
        private void DataChangeAlarmSubscription(Item[] values, object requestHandle)
        {
            try
            {
                // Only successful reads are forwarded. Each callback reports just the items it
                // received, not the whole alarm state.
                List<Item> AlarmItems = new List<Item>();
                foreach (Item item in values)
                {
                    if (!item.ResultID)
                    {
                        continue;
                    }
                    AlarmItems.Add(item);
                }
                // The null-conditional call skips raising the event when no handler is attached.
                OnAlarm?.Invoke(AlarmItems);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 工艺下发

        /// <summary>   
        /// 工艺初始化加载
        /// </summary>
        private void InitLoadProcess()
        {
            try
            {
                // The completion handler and the countdown are attached once here, and
                // ProcessWrite relies on both to reset its busy flag.
                OpcuaGroupProcess = OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "Process").FirstOrDefault());
                //监听异步写入工艺信息完成事件
                OpcuaGroupProcess.AsyncWriteComplete += OpcuaGroupProcess_AsyncWriteComplete;
                //写入超时
                //PC写入工艺超时倒计时功能初始化
                DountdownProcess = new Dountdown(5);
                // When this countdown elapses, the handler resets isProcessWrite and calls
                // ProcessWrite again.
                DountdownProcess.TimeElapsedComplete += DountdownProcess_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 下发工艺资料
        /// </summary>
        public virtual void ProcessWrite()
        {
            try
            {
                // While a write is pending the call only logs and returns. isProcessWrite comes
                // back to true after a fully successful write or when the countdown elapses.
                if (!isProcessWrite)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入工艺过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    return;
                }
                //清除当前工单工艺类信息
                short SN0_16 = 0;
                int SN0_32 = 0;
                // Every item is zeroed first, so points whose SN matches no current step are
                // written as 0. Items with a Byte other than 1 or 2 keep their old value.
                foreach (Item item in OpcuaGroupProcess.Items)
                {
                    switch (item.Byte)
                    {
                        case 1:
                            item.Value = SN0_16;
                            break;
                        case 2:
                            item.Value = SN0_32;
                            break;
                    }
                }
                // With no step list, the zeroed values are not written and the busy flag is left
                // untouched.
                if (CurrentWorkOrder.MixerProcessModels != null)
                {
                    // Each step fills the items whose ServerHandle equals its SN, choosing the
                    // field by the item's Type string; step SN 3 fills every item with
                    // ServerHandle 3.
                    foreach (Business.Model.MixerProcessModel ProcessItem in CurrentWorkOrder.MixerProcessModels.OrderBy(sn => sn.SN))
                    {
                        foreach (Item OpcItem in OpcuaGroupProcess.Items.Where(sh => sh.ServerHandle == ProcessItem.SN))
                        {
                            switch (OpcItem.Type)
                            {
                                case "1":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)ProcessItem.Type;
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = ProcessItem.Type;
                                    }
                                    break;
                                case "2":
                                    if (OpcItem.Byte == 1)
                                    {
                                        // Decimal set points are scaled and floored: MixingTime
                                        // 12.35 with DecimalDigit 1 gives Floor(123.5) = 123.
                                        // Temperature, Pressure, UpTime and DownTime use the same
                                        // rule.
                                        OpcItem.Value = (short)Math.Floor(ProcessItem.MixingTime * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = (int)Math.Floor(ProcessItem.MixingTime * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    break;
                                case "3":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)Math.Floor(ProcessItem.Temperature * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = (int)Math.Floor(ProcessItem.Temperature * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    break;
                                case "4":
                                    if (OpcItem.Byte == 1)
                                    {
                                        // Speed is cast without scaling, so its fraction is cut
                                        // off whatever DecimalDigit holds.
                                        OpcItem.Value = (short)ProcessItem.Speed;
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = (int)ProcessItem.Speed;
                                    }
                                    break;
                                case "5":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)Math.Floor(ProcessItem.Pressure * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = (int)Math.Floor(ProcessItem.Pressure * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    break;
                                case "6":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)ProcessItem.Condition;
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = ProcessItem.Condition;
                                    }
                                    break;
                                case "7":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)ProcessItem.TippingBucketTime;
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = ProcessItem.TippingBucketTime;
                                    }
                                    break;
                                case "8":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)Math.Floor(ProcessItem.UpTime * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = (int)Math.Floor(ProcessItem.UpTime * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    break;
                                case "9":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)Math.Floor(ProcessItem.DownTime * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = (int)Math.Floor(ProcessItem.DownTime * (decimal)Math.Pow(10, OpcItem.DecimalDigit));
                                    }
                                    break;
                                case "10":
                                    // DischargeScale is a string parsed as a number. Text that
                                    // does not parse throws, the outer catch logs it and nothing
                                    // is written, with isProcessWrite still true.
                                    if (OpcItem.Byte == 1)
                                    {
                                        //短整型写入BIN
                                        OpcItem.Value = short.Parse(ProcessItem.DischargeScale);
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        //双字写入BIN
                                        OpcItem.Value = int.Parse(ProcessItem.DischargeScale);
                                    }
                                    break;
                                case "11":
                                    if (OpcItem.Byte == 1)
                                    {
                                        OpcItem.Value = (short)ProcessItem.SN;
                                    }
                                    else if (OpcItem.Byte == 2)
                                    {
                                        OpcItem.Value = ProcessItem.SN;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // The flag is cleared before the task starts, so that both the completion
                    // handler and the timeout handler can set it again. While it is clear, further
                    // ProcessWrite calls only log and return.
                    isProcessWrite = false;
                    Task taskProcess = new Task(() =>
                    {
                        try
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("开始写入工艺数据");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                            // The countdown starts before the write, so the completion handler can
                            // stop it once the write succeeds.
                            DountdownProcess.Start();
                            // The write is only issued here; the log line after it marks the end
                            // of issuing. The result arrives in
                            // OpcuaGroupProcess_AsyncWriteComplete with request handle 0.
                            OpcuaGroupProcess.AsyncWrite(OpcuaGroupProcess.Items.ToArray(), 0);
                            arrLog = new ArrayList();
                            arrLog.Add("写入工艺数据结束");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                        }
                    });
                    taskProcess.Start();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 异步异步写入工艺信息完成事件
        /// </summary>
        /// <param name="ItemValues">点位信息</param>
        /// <param name="requestHandle">请求句柄</param>
        private void OpcuaGroupProcess_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // Success means no item reported ResultID false. Then the busy flag is set, the
                // countdown is stopped and the process-run handshake is started.
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    isProcessWrite = true;
                    DountdownProcess.Stop();
                    arrLog = new ArrayList();
                    arrLog.Add("工艺写入成功,发起工艺启动交握");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    ProcessRun();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入工艺详细资料失败,重写写工艺");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    // On this path isProcessWrite is still false, so the call only logs and
                    // returns; the rewrite comes from DountdownProcess, which was not stopped.
                    ProcessWrite();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 写入工艺超时
        /// </summary>
        void DountdownProcess_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                // The flag is reset first so that the following ProcessWrite passes its guard.
                isProcessWrite = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 写入工艺详细资料失败,重写写工艺,写入超时");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                ProcessWrite();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 下一次旗标写入

        /// <summary>   
        /// 下一次旗标初始化加载
        /// </summary>
        private void InitLoadNextFlag()
        {
            try
            {
                this.OpcuaGroupNextFlag =
                    OpcuaSession.CreateGroup(
                        OpcServer.Groups.Where(n => n.Name == "NextFlag").FirstOrDefault());

                //监听异步写入下一次旗标完成
                OpcuaGroupNextFlag.AsyncWriteComplete += OpcuaGroupNextFlag_AsyncWriteComplete;
                //写入超时
                //PC写入下一次旗标超时倒计时功能初始化
                DountdownNextFlag = new Dountdown(5);
                // When this countdown elapses, its handler resets the busy flag and writes the
                // flag it was started with.
                DountdownNextFlag.TimeElapsedComplete += DountdownNextFlag_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 异步写入下一次旗标
        /// </summary>
        public void NextFlagWrite(short NextFlag)
        {
            try
            {
                // While a write is pending the call only logs and returns; the flag comes back to
                // true on success or timeout.
                if (!isNextFlagWrite)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入旗标过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    return;
                }
                //更新下一次旗标
                short SN0_16 = NextFlag;
                // The same number is kept as a short and an int, so each item gets the type that
                // matches its Byte setting.
                int SN0_32 = NextFlag;

                // Every item of the group receives the same flag.
                foreach (Item item in OpcuaGroupNextFlag.Items)
                {
                    switch (item.Byte)
                    {
                        case 1:
                            item.Value = SN0_16;
                            break;
                        case 2:
                            item.Value = SN0_32;
                            break;
                    }
                }
                Task taskNextFlag = new Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始写入下一次旗标");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                        // The busy flag is cleared inside the task, just before the countdown and
                        // the write. Both carry the flag so the completion or timeout handler can
                        // resend it.
                        isNextFlagWrite = false;
                        DountdownNextFlag.Start(NextFlag);
                        // The flag is also the request handle, so the completion handler reads the
                        // number back with a cast to short.
                        OpcuaGroupNextFlag.AsyncWrite(OpcuaGroupNextFlag.Items.ToArray(), NextFlag);
                        arrLog = new ArrayList();
                        arrLog.Add("写入下一次旗标结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                    }
                });
                taskNextFlag.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 异步写入下一次旗标完成事件
        /// </summary>
        /// <param name="ItemValues">点位信息</param>
        /// <param name="requestHandle">请求句柄</param>
        private void OpcuaGroupNextFlag_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The cast needs the boxed short passed as request handle by NextFlagWrite.
                short NextFlag = (short)requestHandle;
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    isNextFlagWrite = true;
                    DountdownNextFlag.Stop();
                    arrLog = new ArrayList();
                    arrLog.Add("下一次旗标写入成功,结束数据上传交握");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    // Ends the data-upload handshake; its RequestOFFComplete handler then writes
                    // the receive bit off.
                    PLCRequestHandshakeDataUpload.GetRequestOFF();
                    // A flag of 3 also writes Ready false.
                    if (NextFlag == 3)
                    {
                        Ready(false);
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入下一次旗标失败,重写下一次旗标");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    // As in the step write, the busy flag is still clear here, so the call logs
                    // and returns; the resend comes from DountdownNextFlag.
                    NextFlagWrite(NextFlag);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 写入下一次旗标超时
        /// </summary>
        void DountdownNextFlag_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                short NextFlag = 0;
                // Expects the first argument to be the flag passed to Start; without arguments,
                // flag 0 is written.
                if (ActionEventArgs != null && ActionEventArgs.Count() > 0)
                {
                    NextFlag = (short)ActionEventArgs[0];
                }
                isNextFlagWrite = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 写入下一次旗标失败,重写下一次旗标,写入超时");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                NextFlagWrite(NextFlag);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 重启
        /// <summary>   
        /// 重启初始化
        /// </summary>
        private void InitLoadRestart()
        {
            try
            {
                // Same CommType test as in the constructor, choosing between the ZJ and OPC UA
                // handshake classes.
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PCRequestHandshakeRestart = new ZJPCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "Restart").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeRestart = new PCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "Restart").FirstOrDefault());
                }
                // The completion handler only logs.
                PCRequestHandshakeRestart.DeviceActionComplete += PCRequestHandshakeRestart_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 重启
        /// </summary>
        public virtual void Restart()
        {
            try
            {
                //重置当前工单计划量
                CurrentWorkOrder.Dispose();
                // Every reset item is set false and written in one call. The restart handshake
                // starts only after that write succeeds.
                OpcGroupReset.Items.ForEach(v => v.Value = false);
                //PC点位复归为0
                this.OpcGroupReset.AsyncWrite(OpcGroupReset.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 复归点位异步写入完成事件
        /// </summary>
        /// <param name="ItemValues">点位信息</param>
        /// <param name="requestHandle">请求句柄</param>
        private void OpcGroupReset_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // Success means no item reported ResultID false; then DeviceAction(0) starts the
                // restart handshake.
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 点位复归成功");
                    arrLog.Add("PC 执行重启交握 Start");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    //发起PC执行重启交握 PC请求开始
                    if (this.PCRequestHandshakeRestart != null)
                    {
                        this.PCRequestHandshakeRestart.DeviceAction(0);
                    }
                }
                else
                {
                    // Each failed reset write calls Restart again at once, with no delay or count,
                    // which also disposes the work order again.
                    arrLog = new ArrayList();
                    arrLog.Add("PC 点位复归失败");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    //重新发送
                    Restart();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 执行重启交握工序配方后完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PCRequestHandshakeRestart_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行重启交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 工艺启动交握

        /// <summary>   
        /// 工艺启动交握
        /// </summary>
        private void InitLoadProcessRun()
        {
            try
            {
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PCRequestHandshakeProcessRun = new ZJPCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessRun").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeProcessRun = new PCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessRun").FirstOrDefault());
                }
                PCRequestHandshakeProcessRun.DeviceActionComplete += PCRequestHandshakeProcessRun_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 工艺启动
        /// </summary>
        public void ProcessRun()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺启动交握 Start");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                // The null check covers the case where ConnectComplete stopped before this
                // handshake was built.
                if (this.PCRequestHandshakeProcessRun != null)
                {
                    // DeviceAction(0) starts the PC-side handshake; its completion only logs. The
                    // pause window's buttons and a successful step write are the callers.
                    this.PCRequestHandshakeProcessRun.DeviceAction(0);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 执行工艺启动交握工序配方后完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PCRequestHandshakeProcessRun_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺启动交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 数据上传交握初始化
        /// <summary>   
        /// 数据上传交握初始化
        /// </summary>
        private void InitLoadHandshakeDataUpload()
        {
            try
            {
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PLCRequestHandshakeDataUpload = new ZJPLCRepuestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "DataUpload").FirstOrDefault());
                }
                else
                {

                    PLCRequestHandshakeDataUpload = new PLCRepuestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "DataUpload").FirstOrDefault());
                }
                // Four events move the upload sequence: both PLC bits on, PC receive bit written
                // on, PLC request seen off, and PC receive bit written off.
                PLCRequestHandshakeDataUpload.DeviceActionComplete += PLCRequestHandshakeDataUpload_DeviceActionComplete;
                PLCRequestHandshakeDataUpload.ReceiveONComplete += PLCRequestHandshakeDataUpload_ReceiveONComplete;
                PLCRequestHandshakeDataUpload.RequestOFFComplete += PLCRequestHandshakeDataUpload_RequestOFFComplete;
                PLCRequestHandshakeDataUpload.ReceiveOFFComplete += PLCRequestHandshakeDataUpload_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 数据上传交握工序配方后完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeDataUpload_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 数据上传交握点位同时ON,工艺完成，保存数据");
                // The report records are built before the receive bit is written, so they hold the
                // display values of the batch that just ended.
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                
                //保存数据
                OnMixerProcessParameter();
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 数据上传 TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");

                //写入开始
                PLCRequestHandshakeDataUpload.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 数据上传交握PC开始写入完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeDataUpload_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 数据上传信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");

                // Clearing the flag arms the polling loop below; success in the loop or Dispose
                // sets it true and the loop stops.
                IsDataUploadSN = false;

                BackgroundWorker backgroundWorkerReadState = new BackgroundWorker();
                //订阅_DoWork事件。  
                backgroundWorkerReadState.DoWork += (object send, DoWorkEventArgs args) =>
                {
                    try
                    {
                        while (true)
                        {
                            // Polls every 500 ms until SN reads 0; then OnReceiveData fires once
                            // and the loop ends.
                            if (IsDataUploadSN)
                            {
                                break;
                            }
                            if (MixerRealTimeProcess.SN == 0)
                            {
                                IsDataUploadSN = true;
                                //触发下传完成事件
                                OnReceiveData.Invoke(MixerProperty);
                                break;
                            }
                            Thread.Sleep(500);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                    }
                };
                //订阅_RunWorkerCompleted事件。  
                backgroundWorkerReadState.RunWorkerCompleted += (object send, RunWorkerCompletedEventArgs args) =>
                {
                    // The worker disposes itself when it finishes.
                    backgroundWorkerReadState.Dispose();
                };
                //现在进程已经启动了，进程完成后，下面的方法不能立即运行。  
                backgroundWorkerReadState.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 数据上传交握获取PLC Requst OFF 完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeDataUpload_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // After the controller drops its request, the PC receive bit is written off; the
                // final event only logs.
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 数据上传 Requst OFF Complete,开始写入PC 数据上传OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");

                //写入开始
                PLCRequestHandshakeDataUpload.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 数据上传交握PC开始写入OFF完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeDataUpload_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                //完成交握
                arrLog = new ArrayList();
                arrLog.Add("PC 数据上传信号开始写入 False 成功,执行数据上传完成事件，当前批次完成");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 报表参数处理
        /// </summary>
        protected virtual void OnMixerProcessParameter()
        {
            try
            {
                // One record per display step and template key. With the base keys that is 18 for
                // steps of Type 1, 2 or 3 and 17 for the rest, so 10 steps give at most 180 rows.
                List<ProcessTypeRecordModel> ListProcessTypeRecordModels = new List<ProcessTypeRecordModel>();
                ProcessTypeRecordModel processItem;
                foreach (Business.Model.MixerProcessModel Item in CurrentWorkOrder.ShowProcessModels)
                {
                    foreach (string keyItem in ProcessTypeRecordAttributeTemp.Keys)
                    {
                        processItem = new ProcessTypeRecordModel();
                        processItem.WorkOrderNo = CurrentWorkOrder.WorkOrderNo;
                        processItem.Batch = CurrentWorkOrder.CurrentBatch;
                        processItem.ProcessType = Item.Type;
                        processItem.ProcessSN = Item.SN;
                        processItem.AttributeGroup = ProcessTypeRecordAttributeTemp[keyItem].AttributeGroup;
                        processItem.AttributeID = ProcessTypeRecordAttributeTemp[keyItem].AttributeID;
                        processItem.AttributeName = ProcessTypeRecordAttributeTemp[keyItem].AttributeName;
                        // AttributeTime follows the template ID: Start and Setting take StartTime,
                        // End, Complete and Actual take EndTime, and BatchMixingTime matches
                        // neither, so its time stays unset.
                        if (ProcessTypeRecordAttributeTemp[keyItem].AttributeID == "Start" ||
                            ProcessTypeRecordAttributeTemp[keyItem].AttributeID == "Setting")
                        {
                            processItem.AttributeTime = Item.StartTime;
                        }
                        else if (ProcessTypeRecordAttributeTemp[keyItem].AttributeID == "End" ||
                            ProcessTypeRecordAttributeTemp[keyItem].AttributeID == "Complete" ||
                            ProcessTypeRecordAttributeTemp[keyItem].AttributeID == "Actual")
                        {
                            processItem.AttributeTime = Item.EndTime;
                        }
                        // Keys with no case here make no row, so a key added by an override of
                        // InitProcessAttributeTemp also needs a case.
                        switch (keyItem)
                        {
                            //工艺开始时间
                            case "ProcessTime_S":
                                processItem.AttributeValue = Item.StartTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            //工艺结束时间
                            case "ProcessTime_E":
                                processItem.AttributeValue = Item.EndTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            //工艺完成时间
                            case "ProcessTime_C":
                                // Completion time is recorded only for steps of these three types.
                                if (Item.Type == 1 || Item.Type == 2 || Item.Type == 3)
                                {
                                    //取工艺实际结束时间
                                    processItem.AttributeValue = Item.EndTime.ToString();
                                    ListProcessTypeRecordModels.Add(processItem);
                                }
                                break;
                            case "Time_S":
                                processItem.AttributeValue = Item.MixingTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Time_E":
                                processItem.AttributeValue = Item.ActualMixingTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Speed_S":
                                processItem.AttributeValue = Item.Speed.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Speed_E":
                                processItem.AttributeValue = Item.ActualSpeed.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Pressure_S":
                                processItem.AttributeValue = Item.Pressure.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Pressure_E":
                                processItem.AttributeValue = Item.ActualPressure.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Temperature_S":
                                processItem.AttributeValue = Item.Temperature.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Temperature_E":
                                processItem.AttributeValue = Item.ActualTemperature.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Condition":
                                processItem.AttributeValue = Item.Condition.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "TippingBucketTime":
                                processItem.AttributeValue = Item.TippingBucketTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "DownTime":
                                processItem.AttributeValue = Item.DownTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "UpTime":
                                processItem.AttributeValue = Item.UpTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Current":
                                processItem.AttributeValue = Item.ActualCurrent.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            case "Power":
                                processItem.AttributeValue = Item.ActualPower.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            // Every step gets the same batch-wide value read from handle 19.
                            case "BatchMixingTime":
                                processItem.AttributeValue = BatchMixingTime.ToString();
                                ListProcessTypeRecordModels.Add(processItem);
                                break;
                            default:
                                break;
                        }
                    }
                }
                // No database call when nothing was built, as with an empty display list.
                if (ListProcessTypeRecordModels.Count > 0)
                {
                    AddProcessTypeRecord(ListProcessTypeRecordModels);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 工艺结束交握

        /// <summary>   
        /// 工艺结束交握初始化
        /// </summary>
        private void InitLoadProcessEnd()
        {
            try
            {
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PCRequestHandshakeProcessEnd = new ZJPCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessEnd").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeProcessEnd = new PCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessEnd").FirstOrDefault());
                }
                PCRequestHandshakeProcessEnd.DeviceActionComplete += PCRequestHandshakeProcessEnd_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 工艺结束
        /// </summary>
        public void ProcessEnd()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺结束交握 Start");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                // The pause window's cancel button calls this; the completion only logs.
                if (this.PCRequestHandshakeProcessEnd != null)
                {
                    this.PCRequestHandshakeProcessEnd.DeviceAction(0);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 执行工艺结束交握完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PCRequestHandshakeProcessEnd_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺结束交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 工艺继续交握

        /// <summary>   
        /// 工艺继续交握初始化
        /// </summary>
        private void InitLoadProcessContinue()
        {
            try
            {
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PCRequestHandshakeProcessContinue = new ZJPCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessContinue").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeProcessContinue = new PCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessContinue").FirstOrDefault());
                }
                PCRequestHandshakeProcessContinue.DeviceActionComplete += PCRequestHandshakeProcessContinue_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 工艺继续
        /// </summary>
        public void ProcessContinue()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺继续交握 Start");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                // The pause window's continue button calls this; the completion only logs.
                if (this.PCRequestHandshakeProcessContinue != null)
                {
                    this.PCRequestHandshakeProcessContinue.DeviceAction(0);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 执行工艺继续交握完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PCRequestHandshakeProcessContinue_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺继续交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 工艺取消交握

        /// <summary>   
        /// 工艺取消交握初始化
        /// </summary>
        private void InitLoadProcessCancel()
        {
            try
            {
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PCRequestHandshakeProcessCancel = new ZJPCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessCancel").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeProcessCancel = new PCRequestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "ProcessCancel").FirstOrDefault());
                }
                PCRequestHandshakeProcessCancel.DeviceActionComplete += PCRequestHandshakeProcessCancel_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 工艺取消
        /// </summary>
        public void ProcessCancel()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺取消交握 Start");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                // The pause window's skip button calls this; the completion only logs.
                if (this.PCRequestHandshakeProcessCancel != null)
                {
                    this.PCRequestHandshakeProcessCancel.DeviceAction(0);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 执行工艺取消交握完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PCRequestHandshakeProcessCancel_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行工艺取消交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 主磅叫料交握
        /// <summary>   
        /// 主磅叫料交握初始化
        /// </summary>
        private void InitLoadHandshakeHostCALL()
        {
            try
            {
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PLCRequestHandshakeHostCALL = new ZJPLCRepuestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "HostCALL").FirstOrDefault());
                }
                else
                {

                    PLCRequestHandshakeHostCALL = new PLCRepuestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "HostCALL").FirstOrDefault());
                }
                // Same four-event pattern as the data upload, but the receive-on step raises
                // OnHostCALL instead of starting a poll.
                PLCRequestHandshakeHostCALL.DeviceActionComplete += PLCRequestHandshakeHostCALL_DeviceActionComplete;
                PLCRequestHandshakeHostCALL.ReceiveONComplete += PLCRequestHandshakeHostCALL_ReceiveONComplete;
                PLCRequestHandshakeHostCALL.RequestOFFComplete += PLCRequestHandshakeHostCALL_RequestOFFComplete;
                PLCRequestHandshakeHostCALL.ReceiveOFFComplete += PLCRequestHandshakeHostCALL_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 主磅叫料交握工序配方后完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeHostCALL_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 主磅叫料交握点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                //写入开始
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 主磅叫料 TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                // Writes the PC receive bit on; its completion raises OnHostCALL.
                PLCRequestHandshakeHostCALL.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 主磅叫料交握PC开始写入完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeHostCALL_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 主磅叫料信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");

                arrLog = new ArrayList();
                arrLog.Add("执行主磅叫料事件");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                //触发主磅叫料事件 
                OnHostCALL.Invoke(MixerProperty);

                // Called only after the handlers return, so a slow handler delays the rest of this
                // handshake.
                PLCRequestHandshakeHostCALL.GetRequestOFF();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 主磅叫料交握获取PLC Requst OFF 完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeHostCALL_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 主磅叫料 Requst OFF Complete,开始写入PC 主磅叫料OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                //写入开始
                PLCRequestHandshakeHostCALL.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 主磅叫料交握PC开始写入OFF完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeHostCALL_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 主磅叫料信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 胶料叫料交握

        /// <summary>   
        /// 胶料叫料交握初始化
        /// </summary>
        private void InitLoadHandshakeRubberCALL()
        {
            try
            {
                if ((this.OpcServer.CommType == 0 || this.OpcServer.CommType >= 10))
                {
                    PLCRequestHandshakeRubberCALL = new ZJPLCRepuestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "RubberCALL").FirstOrDefault());
                }
                else
                {

                    PLCRequestHandshakeRubberCALL = new PLCRepuestHandshake(this.OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "RubberCALL").FirstOrDefault());
                }
                // Same pattern as the host call, raising OnRubberCALL.
                PLCRequestHandshakeRubberCALL.DeviceActionComplete += PLCRequestHandshakeRubberCALL_DeviceActionComplete;
                PLCRequestHandshakeRubberCALL.ReceiveONComplete += PLCRequestHandshakeRubberCALL_ReceiveONComplete;
                PLCRequestHandshakeRubberCALL.RequestOFFComplete += PLCRequestHandshakeRubberCALL_RequestOFFComplete;
                PLCRequestHandshakeRubberCALL.ReceiveOFFComplete += PLCRequestHandshakeRubberCALL_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 胶料叫料交握工序配方后完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeRubberCALL_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 胶料叫料交握点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                //写入开始
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 胶料叫料 TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                PLCRequestHandshakeRubberCALL.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 胶料叫料交握PC开始写入完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeRubberCALL_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 胶料叫料信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");

                arrLog = new ArrayList();
                arrLog.Add("执行胶料叫料事件");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                //触发胶料叫料事件 
                OnRubberCALL.Invoke(MixerProperty);

                //延时2秒
                System.Threading.Thread.Sleep(2000);

                // Called two seconds after the handlers return. The sleep blocks the thread that
                // raised ReceiveONComplete for that time.
                PLCRequestHandshakeRubberCALL.GetRequestOFF();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 胶料叫料交握获取PLC Requst OFF 完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeRubberCALL_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 胶料叫料 Requst OFF Complete,开始写入PC 胶料叫料OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                //写入开始
                PLCRequestHandshakeRubberCALL.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// PC 胶料叫料交握PC开始写入OFF完成事件
        /// </summary>
        /// <param name="ActionEventArgs">触发此下发后完成的类，主要是提供一些通用性信息传入</param>
        /// <param name="requestHandle">请求句柄</param>
        private void PLCRequestHandshakeRubberCALL_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                //完成交握
                arrLog = new ArrayList();
                arrLog.Add("PC 胶料叫料信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        #endregion

        #region 密炼机监控

        /// <summary>   
        /// 工艺时间发生变化执行操作
        /// </summary>
        /// <param name="OldValue"></param>
        /// <param name="Value"></param>
        private void MixerRealTimeProcess_IntValueChange(int OldValue, int Value)
        {
            try
            {
                // OldValue and Value are matched against step SN: the step whose SN equals
                // OldValue is closed and the one equal to Value is started.
                if (CurrentWorkOrder.ShowProcessModels != null)
                {
                    // 0 means no step was running, so there is nothing to close.
                    if (OldValue > 0)
                    {
                        Business.Model.MixerProcessModel lastMixerProcessModel = CurrentWorkOrder.ShowProcessModels.Where(sn => sn.SN == OldValue).FirstOrDefault();
                        if (lastMixerProcessModel != null)
                        {
                            // Closing copies the live values as they stand at the moment of
                            // change, so the step's actuals are the last ones read before the
                            // switch.
                            lastMixerProcessModel.EndTime = DateTime.Now;
                            lastMixerProcessModel.ActualCurrent = MixerRealTimeProcess.ActualCurrent;
                            lastMixerProcessModel.ActualMixingTime = MixerRealTimeProcess.ActualMixingTime;
                            lastMixerProcessModel.ActualPower = MixerRealTimeProcess.ActualPower;
                            lastMixerProcessModel.ActualPressure = MixerRealTimeProcess.ActualPressure;
                            lastMixerProcessModel.ActualSpeed = MixerRealTimeProcess.ActualSpeed;
                            lastMixerProcessModel.ActualTemperature = MixerRealTimeProcess.ActualTemperature;
                            // ActualHighLowSpeed is 1 when HighLowSpeedValue is true and 0
                            // otherwise.
                            lastMixerProcessModel.ActualHighLowSpeed = MixerValveState.HighLowSpeedValue ? 1 : 0;
                            lastMixerProcessModel.MeteringEnum = Enum.MeteringEnum.MeteringComplete;
                            //工艺结束工序
                            if (lastMixerProcessModel.Type == 1 || lastMixerProcessModel.Type == 22)
                            {
                                // Closing a step of Type 1 or 22 raises OnRubberProcessEnd, if a
                                // handler is attached.
                                OnRubberProcessEnd?.Invoke(MixerProperty);
                            }
                        }
                    }
                    //流程步骤开始
                    if (Value > 0)
                    {
                        foreach (Business.Model.MixerProcessModel mixerProcessModel in CurrentWorkOrder.ShowProcessModels)
                        {
                            // Every step is restated on each change. With Value 4, SN 1 to 3
                            // become complete, SN 4 runs with its set points copied into the live
                            // model, and SN 5 and above wait, which also covers a jump over
                            // several steps.
                            if (mixerProcessModel.SN < Value)
                            {
                                //工艺完成
                                mixerProcessModel.MeteringEnum = Enum.MeteringEnum.MeteringComplete;
                            }
                            else if (mixerProcessModel.SN > Value)
                            {
                                //工艺等待计量
                                mixerProcessModel.MeteringEnum = Enum.MeteringEnum.WaitMetering;
                            }
                            else
                            {
                                mixerProcessModel.StartTime = DateTime.Now;
                                mixerProcessModel.MeteringEnum = Enum.MeteringEnum.Metering;
                                MixerRealTimeProcess.MixingTime = mixerProcessModel.MixingTime;
                                MixerRealTimeProcess.Speed = mixerProcessModel.Speed;
                                MixerRealTimeProcess.Temperature = mixerProcessModel.Temperature;
                                MixerRealTimeProcess.Pressure = mixerProcessModel.Pressure;
                            }
                        }
                    }
                    else
                    {
                        //清除工艺
                        MixerRealTimeProcess.MixingTime = 0;
                        // A value of 0 clears the live set points.
                        MixerRealTimeProcess.Speed = 0;
                        MixerRealTimeProcess.Temperature = 0;
                        MixerRealTimeProcess.Pressure = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>   
        /// 工序载入后 初始化ProcessTypeRecordAttributeTemp
        /// </summary>
        public virtual void InitProcessAttributeTemp()
        {
            try
            {
                // Apart from the ProcessTime keys, keys ending in _S pair with Setting and _E with
                // Actual. The key strings must match the cases in OnMixerProcessParameter.
                ProcessTypeRecordAttributeTemp.Add("ProcessTime_S", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "ProcessTime",
                    AttributeName = "工艺开始时间",
                    AttributeID = "Start"
                });
                ProcessTypeRecordAttributeTemp.Add("ProcessTime_E", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "ProcessTime",
                    AttributeName = "工艺结束时间",
                    AttributeID = "End"
                });
                ProcessTypeRecordAttributeTemp.Add("ProcessTime_C", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "ProcessTime",
                    AttributeName = "工艺完成时间",
                    AttributeID = "Complete"
                });
                ProcessTypeRecordAttributeTemp.Add("Time_S", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Time",
                    AttributeName = "时间",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("Time_E", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Time",
                    AttributeName = "时间",
                    AttributeID = "Actual"
                });
                ProcessTypeRecordAttributeTemp.Add("Speed_S", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Speed",
                    AttributeName = "转速",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("Speed_E", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Speed",
                    AttributeName = "转速",
                    AttributeID = "Actual"
                });
                ProcessTypeRecordAttributeTemp.Add("Pressure_S", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Pressure",
                    AttributeName = "压力",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("Pressure_E", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Pressure",
                    AttributeName = "压力",
                    AttributeID = "Actual"
                });
                ProcessTypeRecordAttributeTemp.Add("Temperature_S", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Temperature",
                    AttributeName = "温度",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("Temperature_E", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Temperature",
                    AttributeName = "温度",
                    AttributeID = "Actual"
                });
                ProcessTypeRecordAttributeTemp.Add("Condition", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Condition",
                    AttributeName = "完成条件",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("TippingBucketTime", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "TippingBucketTime",
                    AttributeName = "翻斗次数",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("DownTime", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "DownTime",
                    AttributeName = "下降时间",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("UpTime", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "UpTime",
                    AttributeName = "上升时间",
                    AttributeID = "Setting"
                });
                ProcessTypeRecordAttributeTemp.Add("Current", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Current",
                    AttributeName = "电流",
                    AttributeID = "Actual"
                });
                ProcessTypeRecordAttributeTemp.Add("Power", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "Power",
                    AttributeName = "功率",
                    AttributeID = "Actual"
                });
                // This AttributeID matches neither time rule, so its report rows carry no
                // AttributeTime.
                ProcessTypeRecordAttributeTemp.Add("BatchMixingTime", new ProcessTypeRecordModel()
                {
                    AttributeGroup = "BatchMixingTime",
                    AttributeName = "批次密炼时间",
                    AttributeID = "BatchMixingTime"
                });
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 写入开始工作定值
        /// </summary>
        /// <param name="Value"></param>
        private void Ready(bool Value)
        {
            try
            {
                //PC未写入完成重新触发时
                if (!IsReadyWrite)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入Ready过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    return;
                }

                // The task clears the flag, starts DountdownReady with the value, sets every item
                // to it and writes with it as request handle, so both handlers can recover the
                // value.
                Task taskProcess = new Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(String.Format("开始写入Ready{0}", Value));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                        IsReadyWrite = false;
                        DountdownReady.Start(Value);
                        OpcGroupReady.Items.ForEach(v => v.Value = Value);
                        OpcGroupReady.AsyncWrite(OpcGroupReady.Items.ToArray(), Value);
                        arrLog = new ArrayList();
                        arrLog.Add("写入Ready结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                    }
                });
                taskProcess.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 异步写入Ready
        /// </summary>
        /// <param name="ItemValues">点位信息</param>
        /// <param name="requestHandle">请求句柄</param>
        void OpcGroupReady_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The cast needs the bool request handle passed by Ready.
                bool Value = (bool)requestHandle;
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    IsReadyWrite = true;
                    DountdownReady.Stop();
                    arrLog = new ArrayList();
                    arrLog.Add(String.Format("Ready写入成功 "));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入Ready失败,重写");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    // The flag is still false here, so Ready only logs and returns; the rewrite
                    // comes from DountdownReady, which was not stopped.
                    Ready(Value);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 写入Ready超时
        /// </summary>
        /// <param name="ActionEventArgs">依次传入参数</param>
        void DountdownReady_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                IsReadyWrite = true;
                bool Value = false;
                arrLog = new ArrayList();
                arrLog.Add("PC 写入Ready失败,重写Ready旗标,写入超时");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                // Without arguments only the busy flag is reset and nothing is resent.
                if (ActionEventArgs != null && ActionEventArgs.Count() > 0)
                {
                    Value = (bool)ActionEventArgs[0];
                    Ready(Value);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 工单开始
        /// </summary>
        public void MixerStart(string WorkOrderNo, int CurrentBatch)
        {
            try
            {
                // Ready(true) is written only when steps were loaded. The batch itself starts
                // later, when the controller raises Running and RefreshCurrentBatchProcess writes
                // the steps.
                if (GetWorkOrderProcess(WorkOrderNo, CurrentBatch))
                {
                    arrLog = new ArrayList();
                    arrLog.Add("包含工艺,执行ready");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                    Ready(true);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("不包含工艺");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 工艺取消
        /// </summary>
        /// <param name="EventArgs"></param>
        /// <returns></returns>
        private bool mixerPasuse_ProcessCancel(object EventArgs)
        {
            try
            {
                // Acts only while handle 26 reports the control mode. The cancel button starts the
                // process-end handshake, and true tells the window that a handshake was started.
                if (MixerValveState.MixerControlMode)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("点击密炼机工艺取消按钮");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Teat, "process");
                    ProcessEnd();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                return false;
            }
        }

        /// <summary>
        /// 工艺跳过
        /// </summary>
        /// <param name="EventArgs"></param>
        /// <returns></returns>
        private bool mixerPasuse_ProcessSkip(object EventArgs)
        {
            try
            {
                // The skip button starts the process-cancel handshake, under the same mode check.
                if (MixerValveState.MixerControlMode)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("点击密炼机工艺跳过按钮");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Teat, "process");
                    ProcessCancel();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                return false;
            }
        }

        /// <summary>
        /// 工艺继续
        /// </summary>
        /// <param name="EventArgs"></param>
        /// <returns></returns>
        private bool mixerPasuse_ProcessContinue(object EventArgs)
        {
            try
            {
                // The continue button starts the process-continue handshake, under the same mode
                // check.
                if (MixerValveState.MixerControlMode)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("点击密炼机工艺继续按钮");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Teat, "process");
                    ProcessContinue();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
                return false;
            }
        }

        /// <summary>
        /// 添加过程数据
        /// </summary>
        protected virtual void AddProcessDataCollection()
        {
            try
            {
                List<ControllerModel.ProcessDataCollectionModel> dataList = new List<ControllerModel.ProcessDataCollectionModel>();
                // Rows are stored only while a work order with a batch number above 0 is loaded.
                if (CurrentWorkOrder.WorkOrderNo != "" && CurrentWorkOrder.CurrentBatch > 0)
                {
                    string str = DateTime.Now.ToString();
                    // The timestamp uses DBDateTimeFormat from AppConfigList when present,
                    // otherwise the default DateTime.ToString.
                    ControllerModel.AppConfigModel item = Business.Component.MachineAttribute.AppConfigList.Where(s => s.ConfigItem.Equals("DBDateTimeFormat")).FirstOrDefault();
                    if (item != null)
                    {
                        str = DateTime.Now.ToString(item.ConfigValue);
                    }
                    dataList.Clear();
                    // Five rows (pressure, speed, temperature, power, current) share one
                    // timestamp, LineID 1, MachineType 1 and the current step Type.
                    dataList.Add(new ControllerModel.ProcessDataCollectionModel()
                    {
                        WorkOrderNo = CurrentWorkOrder.WorkOrderNo,
                        Batch = CurrentWorkOrder.CurrentBatch,
                        LineID = 1,
                        MachineID = Business.Component.MachineAttribute.MachineID,
                        MachineType = 1,
                        ProcessType = MixerRealTimeProcess.Type,
                        AttributeID = "Pressure",
                        AttributeName = "压力",
                        AttributeValue = MixerRealTimeProcess.ActualPressure.ToString(),
                        StrCreateTime = str
                    });
                    dataList.Add(new ControllerModel.ProcessDataCollectionModel()
                    {
                        WorkOrderNo = CurrentWorkOrder.WorkOrderNo,
                        Batch = CurrentWorkOrder.CurrentBatch,
                        LineID = 1,
                        MachineID = Business.Component.MachineAttribute.MachineID,
                        MachineType = 1,
                        ProcessType = MixerRealTimeProcess.Type,
                        AttributeID = "Speed",
                        AttributeName = "转速",
                        AttributeValue = MixerRealTimeProcess.ActualSpeed.ToString(),
                        StrCreateTime = str
                    });
                    dataList.Add(new ControllerModel.ProcessDataCollectionModel()
                    {
                        WorkOrderNo = CurrentWorkOrder.WorkOrderNo,
                        Batch = CurrentWorkOrder.CurrentBatch,
                        LineID = 1,
                        MachineID = Business.Component.MachineAttribute.MachineID,
                        MachineType = 1,
                        ProcessType = MixerRealTimeProcess.Type,
                        AttributeID = "Temperature",
                        AttributeName = "温度",
                        AttributeValue = MixerRealTimeProcess.ActualTemperature.ToString(),
                        StrCreateTime = str
                    });
                    dataList.Add(new ControllerModel.ProcessDataCollectionModel()
                    {
                        WorkOrderNo = CurrentWorkOrder.WorkOrderNo,
                        Batch = CurrentWorkOrder.CurrentBatch,
                        LineID = 1,
                        MachineID = Business.Component.MachineAttribute.MachineID,
                        MachineType = 1,
                        ProcessType = MixerRealTimeProcess.Type,
                        AttributeID = "Power",
                        AttributeName = "功率",
                        AttributeValue = MixerRealTimeProcess.ActualPower.ToString(),
                        StrCreateTime = str
                    });
                    dataList.Add(new ControllerModel.ProcessDataCollectionModel()
                    {
                        WorkOrderNo = CurrentWorkOrder.WorkOrderNo,
                        Batch = CurrentWorkOrder.CurrentBatch,
                        LineID = 1,
                        MachineID = Business.Component.MachineAttribute.MachineID,
                        MachineType = 1,
                        ProcessType = MixerRealTimeProcess.Type,
                        AttributeID = "Current",
                        AttributeName = "电流",
                        AttributeValue = MixerRealTimeProcess.ActualCurrent.ToString(),
                        StrCreateTime = str
                    });
                    // ChartThread calls this while holding the chart lock, so a slow database call
                    // delays the next sample.
                    dboWorkOrderProcess.AddProcessDataCollection(dataList);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 多语言改变
        /// </summary>
        public void ChangeLanguage()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("密炼机多语言改变");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                // Retranslates the texts of the current display list with the newly selected
                // table.
                UpdateShowProcessLanguage();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }

        /// <summary>
        /// 获取工单的配方资料
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        /// <returns></returns>
        public bool GetWorkOrderProcess(string WorkOrderNo, int CurrentBatch)
        {
            // Returns true only when at least one group of rows was read; errors are logged and
            // give false.
            bool Status = false;
            try
            {
                DataSet ds = dboWorkOrderProcess.GetWorkOrderMixerProcess(WorkOrderNo);
                if (ds != null && ds.Tables.Count > 0)
                {
                    List<Business.Model.MixerProcessModel> MixerProcessModels = chMixerProcessModel.ConvertToList(ds.Tables[0]);
                    // Rows are grouped by the header fields. Each group rewrites the header and
                    // replaces MixerProcessModels, so with several groups the last one enumerated
                    // is the one kept.
                    var QueryList = MixerProcessModels.GroupBy(lw => new
                    {
                        lw.WorkOrderNo,
                        lw.Batch,
                        lw.CurrentBatch,
                        lw.FormulaNo,
                        lw.FormulaName,
                        lw.P,
                        lw.I,
                        lw.D,
                        lw.LineID
                    });
                    // Runs whenever the query returns a table. If the table has no rows, the work
                    // order is disposed and false is returned.
                    CurrentWorkOrder.Dispose();
                    foreach (var lwItem in QueryList)
                    {
                        CurrentWorkOrder.MixerProcessModels = new List<Business.Model.MixerProcessModel>();
                        CurrentWorkOrder.WorkOrderNo = lwItem.Key.WorkOrderNo;
                        CurrentWorkOrder.FormulaNo = lwItem.Key.FormulaNo;
                        CurrentWorkOrder.FormulaName = lwItem.Key.FormulaName;
                        CurrentWorkOrder.FinishBatch = lwItem.Key.Batch;
                        CurrentWorkOrder.Batch = lwItem.Key.Batch;
                        // CurrentBatch comes from the caller, while Batch and FinishBatch both
                        // come from the row.
                        CurrentWorkOrder.CurrentBatch = CurrentBatch;
                        CurrentWorkOrder.P = lwItem.Key.P;
                        CurrentWorkOrder.I = lwItem.Key.I;
                        CurrentWorkOrder.D = lwItem.Key.D;
                        CurrentWorkOrder.LineNo = lwItem.Key.LineID;
                        foreach (Business.Model.MixerProcessModel processItem in lwItem.ToList())
                        {
                            // Each step is copied field by field into a new model; times and
                            // actual values are not copied.
                            Business.Model.MixerProcessModel newProcessItem = new Business.Model.MixerProcessModel();
                            newProcessItem.ArrDischargeScale = processItem.ArrDischargeScale;
                            newProcessItem.Batch = processItem.Batch;
                            newProcessItem.Condition = processItem.Condition;
                            newProcessItem.ConfigCode = processItem.ConfigCode;
                            newProcessItem.CurrentBatch = processItem.CurrentBatch;
                            newProcessItem.D = processItem.D;
                            newProcessItem.DischargeScale = processItem.DischargeScale;
                            newProcessItem.DownTime = processItem.DownTime;
                            newProcessItem.FinishBatch = processItem.FinishBatch;
                            newProcessItem.FormulaName = processItem.FormulaName;
                            newProcessItem.FormulaNo = processItem.FormulaNo;
                            newProcessItem.HighLowSpeed = processItem.HighLowSpeed;
                            newProcessItem.I = processItem.I;
                            newProcessItem.IsLowMixer = processItem.IsLowMixer;
                            newProcessItem.MaxRotatingSpeed = processItem.MaxRotatingSpeed;
                            newProcessItem.MinRotatingSpeed = processItem.MinRotatingSpeed;
                            newProcessItem.MixingTime = processItem.MixingTime;
                            newProcessItem.P = processItem.P;
                            newProcessItem.Pressure = processItem.Pressure;
                            newProcessItem.WordCode = processItem.WordCode;
                            newProcessItem.ConditionWordCode = processItem.ConditionWordCode;
                            newProcessItem.ConditionMassage = processItem.ConditionMassage;
                            newProcessItem.ProcessMassage = processItem.ProcessMassage;
                            newProcessItem.SN = processItem.SN;
                            newProcessItem.Speed = processItem.Speed;
                            newProcessItem.StepNo = processItem.StepNo;
                            newProcessItem.Temperature = processItem.Temperature;
                            newProcessItem.TippingBucketTime = processItem.TippingBucketTime;
                            newProcessItem.Type = processItem.Type;
                            newProcessItem.UpTime = processItem.UpTime;
                            newProcessItem.HighLowSpeedWordCode = processItem.HighLowSpeedWordCode;
                            newProcessItem.HighLowSpeedMassage = processItem.HighLowSpeedMassage;
                            newProcessItem.WorkOrderNo = processItem.WorkOrderNo;
                            CurrentWorkOrder.MixerProcessModels.Add(newProcessItem);
                        }
                        Status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
            return Status;
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="ListProcessTypeRecordModels"></param>
        protected void AddProcessTypeRecord(List<ProcessTypeRecordModel> ListProcessTypeRecordModels)
        {
            try
            {
                // RunWorkerAsync returns at once, so the caller does not wait for the database
                // write; a failed write is logged with the DealData type.
                using (BackgroundWorker backgroundWorkerSave = new BackgroundWorker())
                {
                    //订阅_DoWork事件。  
                    backgroundWorkerSave.DoWork +=
                        (object send, DoWorkEventArgs args) =>
                        {
                            try
                            {
                                dboWorkOrderProcess.AddProcessTypeRecord(ListProcessTypeRecordModels);
                            }
                            catch (Exception ex)
                            {
                                Log.GetIns().WriteErrorLog(ex, Log.LogType.DealData);
                            }
                        };
                    //订阅_RunWorkerCompleted事件。  
                    backgroundWorkerSave.RunWorkerCompleted +=
                        (object send, RunWorkerCompletedEventArgs args) =>
                        {
                            backgroundWorkerSave.Dispose();
                        };
                    //现在进程已经启动了，进程完成后，下面的方法不能立即运行。  
                    backgroundWorkerSave.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.PCStart);
            }
        }
        #endregion

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Resets the four busy flags to true, so pending writes may start again and the
            // data-upload polling loop ends.
            isNextFlagWrite = true;
            isProcessWrite = true;
            IsReadyWrite = true;
            IsDataUploadSN = true;
        }
        #endregion

    }
}

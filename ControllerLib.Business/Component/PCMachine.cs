/*
 * Connects one machine controller to its scales, its machine PLC and a system PLC. The constructor
 * picks servers from OpcServers by Num: 1000 for the system session, 100 for the machine session
 * and 1..n for the scales. It then builds each scale with handlers for its events and opens both
 * sessions. Most wiring is deferred to the sessions' ConnectComplete callbacks, which build
 * handshakes, write groups and subscriptions, start the control thread and restart the machine.
 * Scales then ask for recipes through Scale_OnSendFormula, which takes the next waiting section of
 * the in-production work order.
 */
#pragma warning disable
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Event;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using ControllerModel.Business;
using ICMQTT;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Handshake;
using RedisService.DeviceItem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 拌家组件
    /// </summary>
    public partial class PCMachine : CustomMachine
    {

        /// <summary>
        /// 实时数据推送MQTT
        /// </summary>
        protected ICMQTT.ICClient icmqttRealTime;

        #region 变量

        /// <summary>
        /// OPCUaConfig
        /// </summary>
        public IOpcuaConfig SystemZJConfig;
        /// <summary>
        /// OPCUa客户端
        /// </summary>
        public IOpcuaSession MachineSystemSession;
        /// <summary>
        /// OPCServer
        /// </summary>
        private Server MachineZJServer;
        /// <summary>
        /// OPCSubscription
        /// </summary>
        private IOpcuaSubscription PCAlarmScalesSubscription;
        /// <summary>
        /// OPCUa客户端
        /// </summary>
        private IOpcuaSession MachineOpcuaSession;
        /// <summary>
        /// OPCSubscription
        /// </summary>
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription;
        /// <summary>
        /// OPCSubscription
        /// </summary>
        private IOpcuaSubscription[] OpcuaAlarmScalesSubscription;
        /// <summary>
        /// OPCServer
        /// </summary>
        private Server MachineOpcServer;
        /// <summary>
        /// PLCA请求握手
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeA_Call;
        /// <summary>
        /// PLCB请求握手
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeB_Call;
        /// <summary>
        /// PC请求握手
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeRestart;
        /// <summary>
        /// PC请求握手
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeStop;
        /// <summary>
        /// PC请求握手
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeA_DischargeComplete;
        /// <summary>
        /// PC请求握手
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeB_DischargeComplete;
        /// <summary>
        /// 运行状态握手值
        /// </summary>
        public HandshakeValue RunningHandshakeValue;

        /// <summary>
        /// OPC Group
        /// </summary>
        private IOpcuaGroup OpcGroupReady, OpcGroupPause, OpcGroupReset, OpcGroupAM, OpcGroupLight, ZJGroupAlarm;
        /// <summary>
        /// 控制线程
        /// </summary>
        private Thread threadControl;
        private object lockReceiveData = new object();
        private object lockDischargeComplete = new object();
        private object lockCheckComplete = new object();
        private object lockMiddleDischargeComplete = new object();
        private object lockScaleReadyJudge = new object();
        private object lockScaleSectionDischargeCompleteJudge = new object();
        private object lockScaleALLSectionDischargeComplete = new object();
        private object lockStart = new object();
        private object HandshakeSubscription = new object();//订阅锁 防止重复
        private int DbError = 0;//数据库链接错误计数
        private bool DatabaseConnectionError = false;//数据库链接错误
        #endregion

        #region 构造函数
        /// <summary>
        /// 拌家组件
        /// </summary>
        /// <param name="systemConfig"></param>
        /// <param name="OpcServers"></param>
        /// <param name="RedisServices"></param>
        /// <param name="AlarmLanguage"></param>
        /// <param name="LanguageDic"></param>
        public PCMachine(Dictionary<string, string> systemConfig, List<Server> OpcServers, List<DeviceService> RedisServices, Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic) : base(systemConfig, OpcServers, RedisServices, AlarmLanguage, LanguageDic)
        {
            // Any exception ends the rest of setup and is only logged, so the object still exists
            // with whatever was built before the failure; later fields such as sessions or scales
            // may then be null.
            try
            {
                // The system server is matched on Num 1000 alone, without a CommType check, and
                // its config is always a ZJConfig whatever that server's CommType is.
                MachineZJServer = (from nn in OpcServers where nn.Num == 1000 select nn).FirstOrDefault();
                SystemZJConfig = new ZJConfig(MachineZJServer);


                // The machine server must match both the machine's CommType and Num 100; with no
                // match FirstOrDefault gives null, the CommType read on the next line throws, and
                // the catch below ends setup.
                MachineOpcServer = (from nn in OpcServers where nn.CommType == MachineAttribute.CommType && nn.Num == 100 select nn).FirstOrDefault();
                // ZJ, or any CommType at or above ZJTCP, selects the ZJ classes and every other
                // value selects the Opcua classes; the same test repeats below for the session and
                // for each PC request handshake.
                if (MachineOpcServer.CommType == (int)CommTypeEnum.ZJ || MachineOpcServer.CommType >= (int)CommTypeEnum.ZJTCP)
                {
                    OpcuaConfig = new ZJConfig(MachineOpcServer);
                }
                else
                {
                    OpcuaConfig = new OpcuaConfig(MachineOpcServer);
                }

                #region 实例化磅秤
                // Scale slot i is paired with the server whose Num is i + 1, so slot 0 uses server
                // 1 and slot 2 uses server 3, all under the machine's CommType.
                for (int i = 0; i < HostScales.Count(); i++)//实例化料仓
                {
                    Server mscales = (from nn in OpcServers where nn.CommType == MachineAttribute.CommType && nn.Num == i + 1 select nn).FirstOrDefault();

                    // A slot with no matching server is left as it was and gets no event handlers;
                    // Scale_OnSendFormula skips null slots when it looks up a scale.
                    if (mscales != null)
                    {
                        // Shared-pipeline scales are the only kind that also receives SystemState
                        // and ScaleChannelController; both kinds share the machine's OpcuaConfig.
                        if (MachineAttribute.HostScaleType[i].SamePipeline)
                        {
                            // The cast binds before the addition, so ScaleType is (ScaleTypeEnum)i
                            // plus one: slot 0 becomes enum value 1 and slot 1 becomes 2, matching
                            // the server Num chosen above.
                            HostScales[i] = new ScaleSharedPipeline(CurrentWorkOrder, systemConfig, new ScaleAttribute
                            {
                                ScaleType = (ScaleTypeEnum)i + 1,
                                PORL = MachineAttribute.HostScaleType[i].PL,
                                BlankingWay = MachineAttribute.HostScaleType[i].BlankingWay,
                                IsMiddleScale = MachineAttribute.HostScaleType[i].MiddleBucket,
                                SharedPipeline = MachineAttribute.HostScaleType[i].SamePipeline,
                                DecimalDigit = MachineAttribute.HostScaleType[i].DecimalDigit
                            }, OpcuaConfig, mscales, this.SystemState, ScaleChannelController);
                        }
                        else
                        {
                            HostScales[i] = new ScalePCEx(CurrentWorkOrder, systemConfig, new ScaleAttribute
                            {
                                ScaleType = (ScaleTypeEnum)i + 1,
                                PORL = MachineAttribute.HostScaleType[i].PL,
                                BlankingWay = MachineAttribute.HostScaleType[i].BlankingWay,
                                IsMiddleScale = MachineAttribute.HostScaleType[i].MiddleBucket,
                                SharedPipeline = MachineAttribute.HostScaleType[i].SamePipeline,
                                DecimalDigit = MachineAttribute.HostScaleType[i].DecimalDigit
                            }, OpcuaConfig, mscales);
                        }

                        // Every scale feeds the same handlers, which tell scales apart by the
                        // ScaleAttribute passed with each event, not by the sender.
                        HostScales[i].OnSendFormula += Scale_OnSendFormula;//称配方下发事件
                        HostScales[i].OnReceiveData += Scale_OnReceiveData;//称重实时量事件
                        HostScales[i].OnDischargeFlagComplete += CustomMachine_OnDischargeFlagComplete;//放完成事件
                        HostScales[i].OnDischargeComplete += Scale_OnDischargeComplete;//通知下料完成事件
                        HostScales[i].OnCheckComplete += CustomMachine_OnCheckComplete;//复核完成事件
                        HostScales[i].OnMiddleDischargeComplete += Scale_OnMiddleDischargeComplete;//中间仓称重完成事件
                        HostScales[i].OnBucketStockChangeComplete += CustomMachine_OnBucketStockChangeComplete;
                    }
                }
                #endregion

                #region 启动OPC服务

                // The handler is attached before Create so a connection that completes during
                // Create still reaches MachineOpcuaSession_ConnectComplete.
                if (MachineOpcServer.CommType == (int)CommTypeEnum.ZJ || MachineOpcServer.CommType >= (int)CommTypeEnum.ZJTCP)
                {
                    MachineOpcuaSession = new ZJSession(OpcuaConfig, MachineOpcServer);
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;
                    MachineOpcuaSession.Create();
                }
                else
                {
                    MachineOpcuaSession = new OpcuaSession(OpcuaConfig, MachineOpcServer, "");
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;
                    MachineOpcuaSession.Create();
                }
                #endregion


                #region 启动OPC服务

                //系统PLC OPC
                MachineSystemSession = new ZJSession(SystemZJConfig, MachineZJServer);
                // When the system session connects, the PC alarm subscription is set up.
                MachineSystemSession.ConnectComplete += MachineSystemSession_ConnectComplete;
                MachineSystemSession.Create();
                #endregion


                #region 是否启动MQTT发送组件实时数据

                //是否启动MQTT发送组件实时数据
                if (MachineAttribute.SendMQTT)
                {
                    // A new Guid is used as the client id on every construction, so each instance
                    // connects under its own id.
                    icmqttRealTime = new ICClient(new ClientOptions()
                    {
                        clientId = Guid.NewGuid().ToString(),
                        IP = MQTTSetting.IP,
                        port = MQTTSetting.port,
                        pwd = MQTTSetting.pwd,
                        uid = MQTTSetting.uid
                    });
                    icmqttRealTime.Disconnected += icmqttSystem_Disconnected;
                    icmqttRealTime.Connected += icmqttSystem_Connected;
                    // SendThread runs only when SendMQTT is set, after the connection event
                    // handlers are attached.
                    SendThread();
                }
                #endregion

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the bucket stock list each time any scale reports a stock change; a failure is
        /// logged and does not reach the scale that raised the event.
        /// </summary>
        private void CustomMachine_OnBucketStockChangeComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                UpdateBucketStockList();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

        #region OPC连接成功
        /// <summary>
        /// The Status argument is not checked, so the alarm subscription is set up on every
        /// callback, including any repeat connects.
        /// </summary>
        void MachineSystemSession_ConnectComplete(bool Status)
        {
            try
            {
                // Errors from the subscription setup are logged here and do not propagate back
                // into the session's callback.
                InitPCAlarmSubscription();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Everything that depends on the machine session is built here, once it connects. If the
        /// session connects again, this runs again and adds new handshakes and groups; the control
        /// thread is started only once.
        /// </summary>
        void MachineOpcuaSession_ConnectComplete(bool Status)
        {
            try
            {
                //拌家运行状态握手
                RunningHandshakeValue = new HandshakeValue();
                // A fresh HandshakeValue is made on each connect, so handlers attached to an
                // earlier instance stay on that old object.
                RunningHandshakeValue.ValueChange += RunningHandshakeValue_ValueChange;

                // The two PLC call handshakes are loaded before the PC request handshakes and
                // write groups.
                InitLoadHandshakeACALL();
                InitLoadHandshakeB_Call();

                if (MachineOpcServer.CommType == (int)CommTypeEnum.ZJ || MachineOpcServer.CommType >= (int)CommTypeEnum.ZJTCP)
                {
                    // Groups are found by exact name; if no group is named Restart, FirstOrDefault
                    // gives null, .Items throws, and the catch skips everything after it,
                    // including starting the control thread.
                    PCRequestHandshakeRestart = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Restart").FirstOrDefault().Items, "Restart");//PC请求握手
                }
                else
                {
                    PCRequestHandshakeRestart = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Restart").FirstOrDefault().Items, "Restart");//PC请求握手
                }
                // Each PC request handshake gets its own completion handler, one each for restart,
                // stop and the A and B discharge-complete requests.
                PCRequestHandshakeRestart.DeviceActionComplete += PCRequestHandshakeRestart_DeviceActionComplete;

                if (MachineOpcServer.CommType == (int)CommTypeEnum.ZJ || MachineOpcServer.CommType >= (int)CommTypeEnum.ZJTCP)
                {
                    PCRequestHandshakeStop = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Stop").FirstOrDefault().Items, "Stop");
                }
                else
                {
                    PCRequestHandshakeStop = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Stop").FirstOrDefault().Items, "Stop");
                }
                PCRequestHandshakeStop.DeviceActionComplete += PCRequestHandshakeStop_DeviceActionComplete;

                if (MachineOpcServer.CommType == (int)CommTypeEnum.ZJ || MachineOpcServer.CommType >= (int)CommTypeEnum.ZJTCP)
                {
                    PCRequestHandshakeA_DischargeComplete = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "A_DischargeComplete").FirstOrDefault().Items, "A_DischargeComplete");
                }
                else
                {
                    PCRequestHandshakeA_DischargeComplete = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "A_DischargeComplete").FirstOrDefault().Items, "A_DischargeComplete");
                }
                PCRequestHandshakeA_DischargeComplete.DeviceActionComplete += PCRequestHandshakeA_DischargeComplete_DeviceActionComplete;


                if (MachineOpcServer.CommType == (int)CommTypeEnum.ZJ || MachineOpcServer.CommType >= (int)CommTypeEnum.ZJTCP)
                {
                    PCRequestHandshakeB_DischargeComplete = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "B_DischargeComplete").FirstOrDefault().Items, "B_DischargeComplete");
                }
                else
                {
                    PCRequestHandshakeB_DischargeComplete = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "B_DischargeComplete").FirstOrDefault().Items, "B_DischargeComplete");
                }
                PCRequestHandshakeB_DischargeComplete.DeviceActionComplete += PCRequestHandshakeB_DischargeComplete_DeviceActionComplete;


                // Pause, Ready, AM, Light and Reset are plain write groups, not handshakes; their
                // asynchronous write results arrive through the AsyncWriteComplete handlers
                // attached next to each.
                OpcGroupPause = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Pause").FirstOrDefault().Items, "Pause");
                OpcGroupPause.AsyncWriteComplete += new ReceiveEvent.AsyncWriteCompleteEventHandler(OpcGroupPause_AsyncWriteComplete);
                //初始化准备
                OpcGroupReady = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Ready").FirstOrDefault().Items, "Ready");
                OpcGroupReady.AsyncWriteComplete += OpcGroupReady_AsyncWriteComplete;
                OpcGroupAM = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "AM").FirstOrDefault().Items, "AM");
                OpcGroupAM.AsyncWriteComplete += OpcGroupAM_AsyncWriteComplete;
                OpcGroupLight = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Light").FirstOrDefault().Items, "Light");
                OpcGroupLight.AsyncWriteComplete += OpcGroupLight_AsyncWriteComplete;
                OpcGroupReset = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Reset").FirstOrDefault().Items, "Reset");
                OpcGroupReset.AsyncWriteComplete += OpcGroupReset_AsyncWriteComplete;


                //现场握手值注册PLC值变化
                InitHandshakeSubscription();
                //订阅组件报警
                InitAlarmSubscription();
                //初始化工单数据
                UpdateWorkOrderSchedule();
                //初始化组件料仓状态
                UpdateBucketStockList();
                //初始化防呆设置
                if (MachineAttribute.FoolProofing)
                {
                    // The FoolProofing object is kept only in a local variable; it gets the
                    // session, bucket stock data and scales so it can set up barcode scanning.
                    FoolProofing foolProofing = new FoolProofing(systemConfig, MachineOpcServer, MachineOpcuaSession, dboBucketStock, HostScales, BucketStockModels);
                    //防呆配置初始化
                    foolProofing.InitLoadBarcodeScan();
                }
                //启动控制线程
                // Started on the first connect only: its loop goes on using the groups that a
                // reconnect builds anew. As a background thread it ends with the program.
                if (threadControl == null)
                {
                    threadControl = new Thread(new ParameterizedThreadStart(ControlThread)) { IsBackground = true };
                    threadControl.Start();
                }
                // Runs on every connect, after the groups and the control thread are in place, so
                // Restart can write through the groups this connect has just made.
                Restart(false);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex);
            }
        }



        /// <summary>
        /// Only a change to true starts SystemRunning; a change to false, and the AttributeIndex,
        /// are ignored.
        /// </summary>
        private void RunningHandshakeValue_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                if (Value)
                {
                    SystemRunning();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

        #endregion
        #region 控制器
        /// <summary>
        /// 控制线程
        /// </summary>
        private void ControlThread(object obj)
        {
            // The thread's whole work is WriteLight; when it returns or throws, the exception is
            // logged and the thread ends with nothing to start it again, since the connect handler
            // only creates it while threadControl is null.
            try
            {
                WriteLight();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
        #endregion
        #region 称下发配方
        /// <summary>
        /// Raised by a scale that is ready for a recipe; it hands that scale the lowest-numbered
        /// waiting section of the in-production work order and logs a different message for each
        /// lookup that finds nothing.
        /// </summary>
        private void Scale_OnSendFormula(ScaleAttribute ScaleProperty)
        {
            try
            {
                // Null slots are skipped and the first scale whose ScaleType matches is used.
                ScaleEx scale = this.HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                // If more than one work order is InProduction, the first in listWorkOrders order
                // is used.
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.ScaleFormulaModels != null)
                {
                    ScaleFormulaModel scaleFormulaModels = workOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                    if (scaleFormulaModels != null && scaleFormulaModels.SectionFormulaModels != null)
                    {
                        // Takes the waiting section with the lowest Section number: with section 1
                        // done and sections 2 and 3 waiting, section 2 is picked.
                        SectionFormulaModel SectionFormulaModel = scaleFormulaModels.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring).OrderBy(se => se.Section).FirstOrDefault();
                        if (SectionFormulaModel != null)
                        {
                            // The batch counters come from the scale-level formula, and the
                            // section is marked InMeasurement in the work order model before the
                            // scale is checked.
                            SectionFormulaModel.Batch = scaleFormulaModels.Batch;
                            SectionFormulaModel.CurrentBatch = scaleFormulaModels.CurrentBatch;
                            SectionFormulaModel.SectionProductionEnum = SectionProductionEnum.InMeasurement;
                            if (scale != null)
                            {
                                // The scale gets a deep copy, so its changes while measuring do
                                // not alter the work order's section object; FormulaWrite then
                                // sends it, and AddScaleBatchSectionFormula records the work
                                // order's own section object.
                                scale.MeasuringSection = SectionFormulaModel.DeepCopy();
                                scale.FormulaWrite();
                                AddScaleBatchSectionFormula(ScaleProperty, SectionFormulaModel, workOrderModel);
                            }
                            else
                            {
                                // arrLog is a shared field that each branch replaces with a new
                                // list; every message is written under LogType.PC with the scale
                                // type as its key.
                                arrLog = new ArrayList();
                                arrLog.Add("未查询到当前磅秤信息CustomMachine_OnSendFormula");
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.PC, ScaleProperty.ScaleType.ToString());
                            }
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("未查询到需要下载段配方CustomMachine_OnSendFormula 段没有等待计量的配方");
                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.PC, ScaleProperty.ScaleType.ToString());
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("未查询到需要下载磅秤配方CustomMachine_OnSendFormula 当前秤没有配方需要下载");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.PC, ScaleProperty.ScaleType.ToString());
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到正在下载的工单CustomMachine_OnSendFormula 不存在生产的工单");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.PC, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; the scale gets no recipe and is not told of the
                // failure by this handler.
                Common.Log.GetIns().WriteErrorLog(ex);
            }

        }



        #endregion







    }
}
#pragma warning restore

using Common;
using ControllerLib.Business.Component;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


using Opc.Ua.Reference.Client.Event;
namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// PC 执行下料 玻璃称
    /// </summary>
    public class ScalePCEx : ScaleEx
    {
        /// <summary>
        /// Either a ZJSession or an OpcuaSession depending on CommType; every group, subscription
        /// and handshake object in this class is built on it, and OpcDispose disposes it. If
        /// creating it throws in the constructor it stays null, and the Init methods never run
        /// because they wait for its ConnectComplete.
        /// </summary>
        protected Opc.Ua.Reference.Client.IOpcuaSession OpcuaSession;

        /// <summary>
        /// Set in the constructor alongside the session; nothing else in this class reads it
        /// afterwards.
        /// </summary>
        private IOpcuaConfig OPCConfig { get; set; }

        /// <summary>
        /// Supplies CommType, which picks the ZJ or standard helper types, and the named Groups
        /// (RealTime, WeighFlag, Formula, ConduitWeighing and others) that each Init method looks
        /// up by Name with FirstOrDefault.
        /// </summary>
        protected Opc.Ua.Reference.Client.Device.Server OpcServer { get; set; }

        /// <summary>
        /// Assigned once in InitHandshakeSubscription and not read elsewhere in this class; it
        /// stays null when the RealTime group is missing or has no items.
        /// </summary>
        private Opc.Ua.Reference.Client.IOpcuaSubscription OpcuaHandshakeScalesSubscription;

        /// <summary>
        /// Write group for the WeighFlag nodes; MeasurementStart puts the same flag value into
        /// every item of it.
        /// </summary>
        private IOpcuaGroup OpcuaGroupMeasurementFlag;

        /// <summary>
        /// Lock object used only by DataChangeHandshakeSubscription; the write, read and timeout
        /// paths do not take it.
        /// </summary>
        private object HandshakeSubscription = new object();

        // 计量旗标写入
        private Dountdown DountdownMeasurementFlag;
        /// <summary>
        /// True means idle. MeasurementStart sets it false before starting its task, and the write
        /// completion, the timeout handler and ResetDispose set it back to true.
        /// </summary>
        private bool isMeasurementFlag = true;
        /// <summary>
        /// Built in InitLoadMeasurementRun from the StartHandshake group; RealTime handles 401 to
        /// 404 mirror the PLC's four handshake bits into its handshakeValue.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeMeasurementRun;
        /// <summary>
        /// One group serves both the discharge flag write and its read-back, so both the write and
        /// the read completion events are attached to it.
        /// </summary>
        private IOpcuaGroup OpcuaGroupDischargeFlag;
        /// <summary>
        /// Timeout for the discharge flag write; it is started with the flag value so its elapsed
        /// handler can repeat the write with that value.
        /// </summary>
        private Dountdown DountdownDischargeFlag;
        /// <summary>
        /// Timeout for the discharge flag read-back; like the write timer it carries the value
        /// being checked.
        /// </summary>
        private Dountdown DountdownReadDischargeFlag;
        /// <summary>
        /// Busy flag for the discharge flag write, set false inside DischargeStart's task and reset
        /// by the write completion, the timeout or ResetDispose.
        /// </summary>
        private bool isDischargeFlag = true;
        /// <summary>
        /// Busy flag for the read-back started by ReadDischargeFlag, reset by the read completion,
        /// its timeout or ResetDispose.
        /// </summary>
        private bool isReadDischargeFlag = true;
        /// <summary>
        /// Built from DischargeHandshake; handles 501 to 504 update its handshakeValue, and its
        /// completion clears the discharge display and chooses between Check and the discharge
        /// record read.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeDischargeRun;
        /// <summary>
        /// Built from MiddleDischargeHandshake; handles 601 to 604 update it, and its completion
        /// clears TotalMeteringValue and reads the middle bucket record.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeMiddleDischargeRun;
        // 配方写入
        private IOpcuaGroup OpcuaGroupFormula;
        /// <summary>
        /// Started without an argument, so its elapsed handler rebuilds the table by calling
        /// FormulaWrite from the current MeasuringSection rather than from a saved value.
        /// </summary>
        private Dountdown DountdownFormula;
        /// <summary>
        /// Busy flag for the formula write; FormulaWrite sets it false inside its task, just before
        /// starting the timer and the AsyncWrite.
        /// </summary>
        private bool isFormulaWrite = true;

        #region PLC 配方下载交握

        /// <summary>
        /// Built from FormulaHandshake; handles 201 to 204 update its handshakeValue, and its four
        /// events run the formula download sequence.
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeFormula;
        #endregion

        #region PLC数据上传交握

        /// <summary>
        /// Built from the DataUpload group; handles 301 to 304 update it, and its events drive the
        /// full weight read that ends in weighing records.
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeDataUpload;

        /// <summary>
        /// Protected so a derived class can assign it; this class only copies handles 701 to 704
        /// into it, and only when it is not null.
        /// </summary>
        protected IPLCRepuestHandshake PLCRequestHandshakeScaleAsk;
        // 配方详细资料
        private IOpcuaGroup OpcuaGroupDataUpload;
        /// <summary>
        /// Timeout for the full weight read; it is protected and its elapsed handler is virtual, so
        /// derived classes may change the retry.
        /// </summary>
        protected Dountdown DountdownWeighing;
        /// <summary>
        /// Busy flag for GetWeighing, set false inside the read task and reset by the read
        /// completion, the timeout or ResetDispose.
        /// </summary>
        protected bool isWeighingRead = true;
        #endregion

        //检重下排料
        private IOpcuaGroup OpcuaGroupCheckScale;
        /// <summary>
        /// Timeout for the check weighing read started by Check; its elapsed handler reads again.
        /// </summary>
        private Dountdown DountdownCheckScale;
        /// <summary>
        /// Busy flag for Check, reset by the check read completion, its timeout or ResetDispose.
        /// </summary>
        private bool isCheckScale = true;
        // 测试
        protected IOpcuaGroup OpcuaGroupConduitWeighing;

        // 下料完成记录
        private IOpcuaGroup OpcuaGroupDischargeComplete;
        /// <summary>
        /// Read group for the middle bucket's discharge time and zero reading, converted in its
        /// read completion and saved with IsMiddleBucket 1.
        /// </summary>
        private IOpcuaGroup OpcuaGroupMiddleDischargeComplete;


        /// <summary>
        /// Every argument also goes to the base constructor; this constructor keeps the server and
        /// config in its own members and then opens the session, whose ConnectComplete event later
        /// builds all groups and handshakes.
        /// </summary>
        public ScalePCEx(WorkOrderModel CurrentWorkOrder, Dictionary<string, string> systemConfig, ScaleAttribute ScaleProperty, IOpcuaConfig OPCConfig, Server OpcServer)
          : base(CurrentWorkOrder, systemConfig, ScaleProperty, OPCConfig, OpcServer)
        {
            try
            {
                // The Init methods and the subscription read this property for CommType and the
                // named groups.
                this.OpcServer = OpcServer;
                this.OPCConfig = OPCConfig;

                // CommType 0 or 10 and above selects the ZJ session family; every group,
                // subscription and handshake below repeats the same test so the session and its
                // helpers stay of the same family.
                if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                {
                    // The ZJ session is created from the config and server only.
                    OpcuaSession = new ZJSession(OPCConfig, OpcServer);
                    // Subscribe before Create so a connection that completes during Create still
                    // raises ConnectComplete.
                    OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                    OpcuaSession.Create();
                }
                else
                {
                    // The standard session additionally receives the scale type name as text.
                    OpcuaSession = new OpcuaSession(OPCConfig, OpcServer, this.ScaleProperty.ScaleType.ToString());
                    OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                    OpcuaSession.Create();
                }
            }
            catch (Exception ex)
            {
                // A failure while creating the session is logged and not rethrown, so the object
                // is still constructed; the methods that later use the missing groups end in their
                // own catch blocks.
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }



        /// <summary>
        /// OPCUA 配置完成
        /// </summary>
        /// <param name="Status"></param>
        protected virtual void OpcuaSession_ConnectComplete(bool Status)
        {
            // All groups and handshake objects are built after the session reports connected,
            // because CreateGroup needs a live session.
            try
            {
                // 计量旗标
                InitLoadMeasurementFlag();
                // 配方下载
                InitLoadFormula();
                // 配方下载交握
                InitLoadHandshakeFormula();
                // 数据上传交握
                InitLoadHandshakeDataUpload();
                //  载入数据
                InitLoadDataUpload();
                // 测试
                InitLoadConduitWeighing();
                // 排料旗标
                InitLoadDischargeFlag();
                // 启动交握
                InitLoadMeasurementRun();
                // 下料交握
                InitLoadDischargeRun();
                // 中间桶下料交握
                InitLoadMiddleDischargeRun();
                //检重
                InitLoadCheckScale();
                // Handshake
                InitHandshakeSubscription();

                // These two groups are created after the subscription; nothing in the subscription
                // callback touches them.
                InitLoadDischargeComplete();
                InitLoadMiddleDischargeComplete();
            }
            catch (Exception ex)
            {
                // Each Init method catches and logs its own exceptions, so a missing group stops
                // only its own setup and the calls after it still run. Status is not read, so this
                // whole sequence runs whether the session reports true or false.
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        #region SUBSCRIPTION->Hanshake交握
        /// <summary>
        /// Builds the single data-change subscription for this scale from the items of the RealTime
        /// group, with DataChangeHandshakeSubscription as its callback.
        /// </summary>
        private void InitHandshakeSubscription()
        {
            try
            {
                if (OpcServer != null)
                {
                    Group group = OpcServer.Groups.Where(n => n.Name == "RealTime").FirstOrDefault();
                    // A missing RealTime group or one without items leaves the subscription unset
                    // without any log entry, and then no scale value, conduit state or handshake
                    // bit is ever updated.
                    if (group != null && group.Items != null)
                    {
                        if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                        {
                            // The subscription name is the scale type plus "Handshake", so each
                            // scale gets its own subscription on a shared server.
                            OpcuaHandshakeScalesSubscription = new ZJSubscription(this.OpcuaSession, group.Items, ScaleProperty.ScaleType.ToString() + "Handshake", this.DataChangeHandshakeSubscription);
                        }
                        else
                        {
                            // Same name and callback as the ZJ branch; only the subscription type
                            // differs.
                            OpcuaHandshakeScalesSubscription = new OpcuaSubscription(this.OpcuaSession, group.Items, ScaleProperty.ScaleType.ToString() + "Handshake", this.DataChangeHandshakeSubscription);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// 处理交握点位变化
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            try
            {
                // Notifications can arrive on several threads; the lock keeps one batch from
                // interleaving with another while handshake fields are being updated.
                lock (HandshakeSubscription)
                {
                    // Items are applied in array order, so when one batch carries two values for
                    // the same handle, the later one is the value that remains.
                    foreach (Item item in values)
                    {
                        // Items whose read failed are skipped, so a bad quality leaves the
                        // previous value in place rather than zeroing it.
                        if (item.ResultID)
                        {
                            // ClientHandle values are the routing keys configured on the RealTime
                            // group: 1-12 scale readings and outputs, 101-120 conduit states,
                            // 201-704 the four handshake groups (Start, Request, Receive, Complete
                            // in that order), 801 value state. A new node needs a matching case
                            // here or its changes are dropped silently.
                            switch (item.ClientHandle)
                            {
                                // 称量旗标
                                case 1:
                                    if (item.Byte == 1)
                                    {
                                        // Raw weight is a fixed-point integer from the PLC;
                                        // dividing by 10^DecimalDigit restores the unit value.
                                        // With DecimalDigit 2 a raw 12345 becomes 123.45. Byte 1
                                        // marks a 16-bit register, so the value is unboxed as
                                        // short.
                                        ScaleProperty.ScaleValue = double.Parse(((short)item.Value / Math.Pow(10, ScaleProperty.DecimalDigit)).ToString());
                                    }
                                    else
                                    {
                                        // Any Byte other than 1 is treated as a 32-bit register,
                                        // so the boxed value must really be an int or the cast
                                        // throws and the rest of the batch in this callback is
                                        // skipped.
                                        ScaleProperty.ScaleValue = double.Parse(((int)item.Value / Math.Pow(10, ScaleProperty.DecimalDigit)).ToString());
                                    }
                                    break;
                                // The middle scale weight uses the same fixed-point rule and the
                                // same DecimalDigit as the main scale: raw 800 with DecimalDigit 1
                                // becomes 80.
                                case 2:
                                    if (item.Byte == 1)
                                    {
                                        ScaleProperty.MiddleScaleValue = double.Parse(((short)item.Value / Math.Pow(10, ScaleProperty.DecimalDigit)).ToString());
                                    }
                                    else
                                    {
                                        ScaleProperty.MiddleScaleValue = double.Parse(((int)item.Value / Math.Pow(10, ScaleProperty.DecimalDigit)).ToString());
                                    }
                                    break;

                                // Handles 10 to 12 are unboxed directly as bool, so these nodes
                                // must deliver a boolean value.
                                case 10:
                                    ScaleProperty.FanRun = (bool)item.Value;
                                    break;
                                case 11:
                                    ScaleProperty.DischargeValve = (bool)item.Value;
                                    break;
                                case 12:
                                    ScaleProperty.MiddleDischargeValve = (bool)item.Value;
                                    break;

                                // 管道状态读取
                                case 101:
                                    // Client handle 101 maps to index 0, so the 20 handles 101-120
                                    // need ConduitStateValues to hold at least 20 entries.
                                    ConduitStateValues[0].Value = (bool)item.Value;
                                    break;
                                case 102:
                                    ConduitStateValues[1].Value = (bool)item.Value;
                                    break;
                                case 103:
                                    ConduitStateValues[2].Value = (bool)item.Value;
                                    break;
                                case 104:
                                    ConduitStateValues[3].Value = (bool)item.Value;
                                    break;
                                case 105:
                                    ConduitStateValues[4].Value = (bool)item.Value;
                                    break;
                                case 106:
                                    ConduitStateValues[5].Value = (bool)item.Value;
                                    break;
                                case 107:
                                    ConduitStateValues[6].Value = (bool)item.Value;
                                    break;
                                case 108:
                                    ConduitStateValues[7].Value = (bool)item.Value;
                                    break;
                                case 109:
                                    ConduitStateValues[8].Value = (bool)item.Value;
                                    break;
                                case 110:
                                    ConduitStateValues[9].Value = (bool)item.Value;
                                    break;
                                case 111:
                                    ConduitStateValues[10].Value = (bool)item.Value;
                                    break;
                                case 112:
                                    ConduitStateValues[11].Value = (bool)item.Value;
                                    break;
                                case 113:
                                    ConduitStateValues[12].Value = (bool)item.Value;
                                    break;
                                case 114:
                                    ConduitStateValues[13].Value = (bool)item.Value;
                                    break;
                                case 115:
                                    ConduitStateValues[14].Value = (bool)item.Value;
                                    break;
                                case 116:
                                    ConduitStateValues[15].Value = (bool)item.Value;
                                    break;
                                case 117:
                                    ConduitStateValues[16].Value = (bool)item.Value;
                                    break;
                                case 118:
                                    ConduitStateValues[17].Value = (bool)item.Value;
                                    break;
                                case 119:
                                    ConduitStateValues[18].Value = (bool)item.Value;
                                    break;
                                case 120:
                                    ConduitStateValues[19].Value = (bool)item.Value;
                                    break;

                                // 配方下传交握
                                case 201:
                                    // These cases only store the new bit on handshakeValue; the
                                    // subscription callback calls no handshake method itself.
                                    PLCRequestHandshakeFormula.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 202:
                                    PLCRequestHandshakeFormula.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 203:
                                    PLCRequestHandshakeFormula.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 204:
                                    PLCRequestHandshakeFormula.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                // 数据上传交握
                                case 301:
                                    // The data upload bits use the same Start, Request, Receive
                                    // and Complete layout as the formula handshake, on handles 301
                                    // to 304.
                                    PLCRequestHandshakeDataUpload.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 302:
                                    PLCRequestHandshakeDataUpload.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 303:
                                    PLCRequestHandshakeDataUpload.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 304:
                                    PLCRequestHandshakeDataUpload.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                // 计量启动交握
                                case 401:
                                    PCRequestHandshakeMeasurementRun.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 402:
                                    PCRequestHandshakeMeasurementRun.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 403:
                                    PCRequestHandshakeMeasurementRun.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 404:
                                    PCRequestHandshakeMeasurementRun.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                // 排料启动交握
                                case 501:
                                    PCRequestHandshakeDischargeRun.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 502:
                                    PCRequestHandshakeDischargeRun.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 503:
                                    PCRequestHandshakeDischargeRun.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 504:
                                    PCRequestHandshakeDischargeRun.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                // 中间桶排料启动交握
                                case 601:
                                    PCRequestHandshakeMiddleDischargeRun.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 602:
                                    PCRequestHandshakeMiddleDischargeRun.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 603:
                                    PCRequestHandshakeMiddleDischargeRun.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 604:
                                    PCRequestHandshakeMiddleDischargeRun.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                // 通知中控交握
                                case 701:
                                    // The scale-ask handshake is never created in this class; a
                                    // derived class assigns it, hence the null checks that the
                                    // other handshakes do not have.
                                    if (PLCRequestHandshakeScaleAsk != null)
                                        PLCRequestHandshakeScaleAsk.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 702:
                                    if (PLCRequestHandshakeScaleAsk != null)
                                        PLCRequestHandshakeScaleAsk.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 703:
                                    if (PLCRequestHandshakeScaleAsk != null)
                                        PLCRequestHandshakeScaleAsk.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 704:
                                    if (PLCRequestHandshakeScaleAsk != null)
                                        PLCRequestHandshakeScaleAsk.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                // The value state keeps the register width: a Byte 1 item is
                                // unboxed as short, any other as int, before being stored.
                                case 801:
                                    if (item.Byte == 1)
                                    {
                                        ScaleProperty.ValueState = (short)item.Value;
                                    }
                                    else
                                    {
                                        ScaleProperty.ValueState = (int)item.Value;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception leaves the lock block before reaching here, so the lock is
                // released and the next notification can still be processed.
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion

        #region SCALE->Start启动交握
        /// <summary>
        /// Creates the PC-started measurement start handshake over the StartHandshake group;
        /// MeasurementRun starts it after the flag write succeeds.
        /// </summary>
        private void InitLoadMeasurementRun()
        {
            try
            {
                if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                {
                    // A missing StartHandshake group yields null here; the handshake object
                    // receives it as is.
                    PCRequestHandshakeMeasurementRun = new ZJPCRequestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "StartHandshake").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeMeasurementRun = new PCRequestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "StartHandshake").FirstOrDefault());
                }

                // Its completion handler only logs, so nothing further is chained from the end of
                // this handshake in this class.
                PCRequestHandshakeMeasurementRun.DeviceActionComplete += PCRequestHandshakeMeasurementRun_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }


        /// <summary>
        /// 磅秤生产
        /// </summary>
        public void MeasurementRun()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行计量启动交握 Start");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // When the handshake object was never built, the start is logged and then dropped
                // without an error.
                if (PCRequestHandshakeMeasurementRun != null)
                {
                    // The argument 0 is the request handle echoed back in DeviceActionComplete; it
                    // is not read there.
                    PCRequestHandshakeMeasurementRun.DeviceAction(0);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        private void PCRequestHandshakeMeasurementRun_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行计量启动交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion

        #region SCALE->Weighing Flag配方 称量旗标 

        /// <summary>
        /// Builds the WeighFlag write group and its Dountdown; both are used by MeasurementStart,
        /// the write completion and the timeout handler.
        /// </summary>
        private void InitLoadMeasurementFlag()
        {
            try
            {
                this.OpcuaGroupMeasurementFlag = this.OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "WeighFlag").FirstOrDefault());
                // The completion handler is attached once here, and every MeasurementStart write
                // reports through it.
                this.OpcuaGroupMeasurementFlag.AsyncWriteComplete += OpcuaGroupMeasurementFlag_AsyncWriteComplete;
                // Dountdown(5) guards the asynchronous write; if no completion arrives in time the
                // timeout handler clears the busy flag and rewrites.
                DountdownMeasurementFlag = new Dountdown(5);
                DountdownMeasurementFlag.TimeElapsedComplete += DountdownMeasurementFlag_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// 计量开始
        /// </summary>
        public override void MeasurementStart(short value)
        {
            try
            {
                // isMeasurementFlag false means a write is in flight; a second call is logged and
                // dropped rather than queued, so the caller must not rely on its value being
                // written.
                if (isMeasurementFlag == false)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入计量旗标过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    return;
                }
                // The busy flag is set before the task starts, so a second call that comes before
                // the task has run is turned away by the check above.
                isMeasurementFlag = false;
                // The write runs on a Task started without waiting, so MeasurementStart returns
                // before the write is sent; the outcome is only seen in
                // OpcuaGroupMeasurementFlag_AsyncWriteComplete or the timeout.
                System.Threading.Tasks.Task t2 = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("PC 开始写入计量旗标值{0}", value));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        // The value goes to the countdown so a timeout can rewrite the same value.
                        DountdownMeasurementFlag.Start(value);
                        // Every item in the group receives the same flag value; for example value
                        // 3 goes to a Byte 2 item as Int32 3 and to any other item as Int16 3.
                        foreach (Item item in OpcuaGroupMeasurementFlag.Items)
                        {
                            // Byte 2 registers are 32-bit and need an Int32 boxed value; writing a
                            // boxed short to them would be rejected by the server.
                            if (item.Byte == 2)
                            {
                                // Convert.ToInt32 widens the short without change, so a negative
                                // flag such as -1 is written as -1.
                                item.Value = Convert.ToInt32(value);
                            }
                            else
                            {
                                item.Value = value;
                            }
                        }
                        // The flag value is passed as the request handle so the completion handler
                        // can retry with the same value on failure.
                        OpcuaGroupMeasurementFlag.AsyncWrite(OpcuaGroupMeasurementFlag.Items.ToArray(), value);
                        // This entry marks that AsyncWrite returned, not that the PLC accepted the
                        // value.
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("PC 写入计量旗标值{0}结束", value));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
                    }
                });
                t2.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the server answers the flag write; success moves on to the start handshake
        /// through MeasurementRun, failure writes the same value again.
        /// </summary>
        private void OpcuaGroupMeasurementFlag_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The busy flag and timer are reset before inspecting the result so a retry issued
                // below is not refused as still in progress.
                isMeasurementFlag = true;
                DountdownMeasurementFlag.Stop();
                // Success requires every item to report ResultID true; one failed node makes the
                // whole write count as failed.
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入计量旗标完成");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // 下料 交握
                    MeasurementRun();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入计量旗标 失败");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    arrLog = new ArrayList();
                    // Each item's NodeId and StatusCode are logged on failure so the rejected node
                    // can be found in the OPC log.
                    foreach (Item item in ItemValues)
                    {
                        arrLog.Add(string.Format("{0},{1}", item.NodeId, item.StatusCode));
                    }
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.OPC, ScaleProperty.ScaleType.ToString());
                    // A null handle means the value is unknown, so no retry is made; the busy flag
                    // is already reset, so the next caller can start a write.
                    if (requestHandle != null)
                    {
                        short value;
                        // TryParse leaves value 0 when the handle cannot be parsed, so the retry
                        // then writes 0.
                        short.TryParse(requestHandle.ToString(), out value);
                        // The retry goes through MeasurementStart again, so it gets a new task, a
                        // new timer start and the same failure handling; repeated failures keep
                        // repeating without a limit.
                        MeasurementStart(value);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the Dountdown started in MeasurementStart elapses without a completion;
        /// ActionEventArgs carries the value given to Start.
        /// </summary>
        private void DountdownMeasurementFlag_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 写入计量旗标超时");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // The timeout clears the busy flag itself, since no completion callback will do it
                // for the lost request.
                isMeasurementFlag = true;
                DountdownMeasurementFlag.Stop();
                // The timeout path rewrites the value of the timed-out call, which the countdown
                // carries.
                short value;
                // A null or empty ActionEventArgs makes the index throw, and the catch below logs
                // it, so no retry happens in that case.
                short.TryParse(ActionEventArgs[0].ToString(), out value);
                MeasurementStart(value);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion
        #region SCALE->Formula Hanshake配方下载交握
        /// <summary>
        /// Creates the PLC-started formula handshake over FormulaHandshake and wires its four
        /// stages; the write stage also needs the Formula group built by InitLoadFormula.
        /// </summary>
        private void InitLoadHandshakeFormula()
        {
            try
            {
                if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                {
                    // Formula download is PLC-initiated: the PLC raises its handshake, and the
                    // four events below drive the PC side through ON, write, wait for Request OFF,
                    // then OFF.
                    PLCRequestHandshakeFormula = new ZJPLCRepuestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "FormulaHandshake").FirstOrDefault());
                }
                else
                {
                    PLCRequestHandshakeFormula = new PLCRepuestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "FormulaHandshake").FirstOrDefault());
                }
                PLCRequestHandshakeFormula.DeviceActionComplete += PLCRequestHandshakeFormula_DeviceActionComplete;
                PLCRequestHandshakeFormula.ReceiveONComplete += PLCRequestHandshakeFormula_ReceiveONComplete;
                PLCRequestHandshakeFormula.RequestOFFComplete += PLCRequestHandshakeFormula_RequestOFFComplete;
                // The events arrive as DeviceActionComplete, then ReceiveONComplete, then, after
                // the formula write calls GetRequestOFF, RequestOFFComplete, and finally
                // ReceiveOFFComplete.
                PLCRequestHandshakeFormula.ReceiveOFFComplete += PLCRequestHandshakeFormula_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Fires when the PLC handshake points are all on; the PC answers by setting its receive
        /// point on.
        /// </summary>
        private void PLCRequestHandshakeFormula_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 配方下载点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 配方交握 TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // The formula itself is not written yet; that waits until the receive point is
                // confirmed on.
                PLCRequestHandshakeFormula.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// On_SendFormula is inherited and receives ScaleProperty; FormulaWrite, which performs the
        /// group write and ends in GetRequestOFF, is not called from this handler directly.
        /// </summary>
        private void PLCRequestHandshakeFormula_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // 开始写入配方
                On_SendFormula(ScaleProperty);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Reached after GetRequestOFF, which the formula write completion calls once the table has
        /// been accepted.
        /// </summary>
        private void PLCRequestHandshakeFormula_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 配方下载 Requst OFF Complete,开始写入PC 配方交握OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());

                // The PC receive point goes off only after the PLC has dropped Request, completing
                // the four-step handshake.
                PLCRequestHandshakeFormula.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// ONFormulaWriteComplete is the last step of the download and is empty in this class, so
        /// derived classes can act on it.
        /// </summary>
        private void PLCRequestHandshakeFormula_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());

                // 交握完成
                ONFormulaWriteComplete();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion
        #region SCALE->配方详细资料
        /// <summary>
        /// Builds the Formula write group, leaving out the Area and Bucket nodes when BlankingWay
        /// is set, together with its write completion and retry timer.
        /// </summary>
        private void InitLoadFormula()
        {
            try
            {
                // FirstOrDefault followed by .Items throws if the Formula group is absent; the
                // catch below then logs it and the group stays null.
                var items = OpcServer.Groups.Where(n => n.Name == "Formula").FirstOrDefault().Items;
                // With BlankingWay the Area and Bucket nodes are left out of the group, which is
                // why the formula loop only writes those when BlankingWay is false.
                if (ScaleProperty.BlankingWay)
                {
                    // The list overload names the new group "Formula"; the unfiltered branch
                    // passes the same name.
                    OpcuaGroupFormula = OpcuaSession.CreateGroup(items.Where(s => s.Name != "Area" && s.Name != "Bucket").ToList(), "Formula");
                }
                else
                {
                    OpcuaGroupFormula = OpcuaSession.CreateGroup(items, "Formula");
                }
                OpcuaGroupFormula.AsyncWriteComplete += OpcuaGroupFormula_AsyncWriteComplete;
                // A write that does not complete in 5 is retried by the timeout handler.
                DountdownFormula = new Dountdown(5);
                DountdownFormula.TimeElapsedComplete += DountdownFormula_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Clears every Byte 1 or Byte 2 slot of the Formula group to zero, fills the slots whose
        /// ServerHandle equals a detail's Sequence, and then writes the whole table in one
        /// AsyncWrite on a Task; the completion, the timeout and the formula handshake continue
        /// from there.
        /// </summary>
        public override void FormulaWrite()
        {
            try
            {
                // A formula write already in flight makes this call return without writing; the
                // busy flag is cleared by completion, timeout or ResetDispose.
                if (isFormulaWrite == false)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入配方过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    return;
                }
                // 清台
                short areaNo = 0;
                // The two zero constants match the register widths: Byte 1 items get a boxed Int16
                // 0 and Byte 2 items a boxed Int32 0, while items with any other Byte keep the
                // value from the previous formula.
                int barrelNo = 0;
                // Clearing first means a slot that has no matching detail this time is sent as 0
                // rather than with the previous formula's value.
                foreach (Item item in OpcuaGroupFormula.Items)
                {
                    switch (item.Byte)
                    {
                        case 1:
                            item.Value = areaNo;
                            // WritePriority 1 is set on all cleared items; the meaning of the
                            // priority lies in the group's write logic.
                            item.WritePriority = 1;
                            break;
                        case 2:
                            item.Value = barrelNo;
                            item.WritePriority = 1;
                            break;
                        default:
                            break;
                    }
                }

                // 开始写入配方
                if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                {
                    // 开始写入配方
                    string item = "A";
                    // Details are written in Sequence order; each detail is matched to a PLC slot
                    // by Sequence equal to the item's ServerHandle, so a detail with no matching
                    // slot is silently not sent.
                    foreach (FormulaDetailModel fd in MeasuringSection.FormulaDetailModels.OrderBy(s => s.Sequence))
                    {
                        item = fd.LineNo;
                        // The send time is kept as StartTime; Conduit_ValueChange overwrites it
                        // when the conduit really opens, and the full upload copies it into the
                        // weighing record.
                        fd.StartTime = DateTime.Now;
                        fd.StartTime = DateTime.Now;

                        // 写原材料区和桶位
                        foreach (Item itemSP in OpcuaGroupFormula.Items.Where(t => t.Name == "Channel"))
                        {
                            // Break after the first match: each Sequence is expected to own one
                            // node per field name.
                            if (fd.Sequence == itemSP.ServerHandle)
                            {
                                // Channel numbers are sent as whole numbers without DecimalDigit
                                // scaling. Each field loop scans only the items of one Name, so
                                // one Sequence can own one node per field name.
                                if (itemSP.Byte == 1)
                                {
                                    // Byte 1 slots take a short, so a channel number above 32767
                                    // would not fit.
                                    itemSP.Value = (short)fd.ChannelNo;
                                }
                                else
                                {
                                    itemSP.Value = fd.ChannelNo;
                                }
                                break;
                            }
                        }

                        // With BlankingWay set the Area and Bucket nodes are not in the group at
                        // all, so this test also avoids looking for them.
                        if (!ScaleProperty.BlankingWay)
                        {
                            foreach (Item Instem2 in OpcuaGroupFormula.Items.Where(t => t.Name == "Area"))
                            {
                                if (fd.Sequence == Instem2.ServerHandle)
                                {
                                    // Area and bucket numbers, like channels, are sent unscaled in
                                    // the register width of their slot.
                                    if (Instem2.Byte == 1)
                                    {
                                        Instem2.Value = (short)fd.AreaNo;
                                    }
                                    else
                                    {
                                        Instem2.Value = fd.AreaNo;
                                    }
                                    break;
                                }
                            }
                            foreach (Item Instem3 in OpcuaGroupFormula.Items.Where(t => t.Name == "Bucket"))
                            {
                                if (fd.Sequence == Instem3.ServerHandle)
                                {
                                    if (Instem3.Byte == 1)
                                    {
                                        Instem3.Value = (short)fd.BarrelNo;
                                    }
                                    else
                                    {
                                        Instem3.Value = fd.BarrelNo;
                                    }
                                    break;
                                }
                            }
                        }
                        foreach (Item Instem6 in OpcuaGroupFormula.Items.Where(t => t.Name == "SetValue"))
                        {
                            if (fd.Sequence == Instem6.ServerHandle)
                            {
                                // The decimal product is floored before the explicit cast; a
                                // floored value outside the Int16 range makes the cast throw
                                // OverflowException, which the outer catch logs, and then no write
                                // task is started for this call.
                                if (Instem6.Byte == 1)
                                {
                                    // Set value is scaled to fixed point and floored, never
                                    // rounded: 12.345 with DecimalDigit 2 gives 1234, i.e. 12.34
                                    // on the PLC. Floor of a negative value moves away from zero.
                                    Instem6.Value = (short)Math.Floor(fd.SetValue * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                else
                                {
                                    // For wider registers the same floor goes to Int32; with
                                    // DecimalDigit 3 a set value of 1500.5 becomes 1500500.
                                    Instem6.Value = (int)Math.Floor(fd.SetValue * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                break;
                            }
                        }
                        foreach (Item Instem7 in OpcuaGroupFormula.Items.Where(t => t.Name == "Speed"))
                        {
                            if (fd.Sequence == Instem7.ServerHandle)
                            {
                                if (Instem7.Byte == 1)
                                {
                                    // Speed uses the same scaling as the weight fields, with the
                                    // scale's DecimalDigit rather than a per-item one.
                                    Instem7.Value = (short)Math.Floor(fd.Speed * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                else
                                {
                                    Instem7.Value = (int)Math.Floor(fd.Speed * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // The drop value is converted like the set value; 0.25 with DecimalDigit 2
                        // becomes 25.
                        foreach (Item Instem8 in OpcuaGroupFormula.Items.Where(t => t.Name == "Drop"))
                        {
                            if (fd.Sequence == Instem8.ServerHandle)
                            {
                                if (Instem8.Byte == 1)
                                {
                                    Instem8.Value = (short)Math.Floor(fd.Drop * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                else
                                {
                                    Instem8.Value = (int)Math.Floor(fd.Drop * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                break;
                            }
                        }
                        foreach (Item Instem9 in OpcuaGroupFormula.Items.Where(t => t.Name == "Stop"))
                        {
                            if (fd.Sequence == Instem9.ServerHandle)
                            {
                                if (Instem9.Byte == 1)
                                {
                                    // Stop weight is read from StopValue on the detail, although
                                    // the node is named Stop.
                                    Instem9.Value = (short)Math.Floor(fd.StopValue * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                else
                                {
                                    Instem9.Value = (int)Math.Floor(fd.StopValue * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // Both tolerance limits use the same scaling and flooring, so a tolerance
                        // of 0.05 with DecimalDigit 1 becomes 0.5 and is floored to 0 on the PLC.
                        foreach (Item Instem10 in OpcuaGroupFormula.Items.Where(t => t.Name == "OverproofDown"))
                        {
                            if (fd.Sequence == Instem10.ServerHandle)
                            {
                                if (Instem10.Byte == 1)
                                {
                                    Instem10.Value = (short)Math.Floor(fd.OverproofDown * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                else
                                {
                                    Instem10.Value = (int)Math.Floor(fd.OverproofDown * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                break;
                            }
                        }
                        foreach (Item Instem11 in OpcuaGroupFormula.Items.Where(t => t.Name == "OverproofUp"))
                        {
                            if (fd.Sequence == Instem11.ServerHandle)
                            {
                                if (Instem11.Byte == 1)
                                {
                                    Instem11.Value = (short)Math.Floor(fd.OverproofUp * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                else
                                {
                                    Instem11.Value = (int)Math.Floor(fd.OverproofUp * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // 寸动
                        if (ScaleProperty.BlankingWay)
                        {
                            // Inch values are only sent when BlankingWay is on; otherwise the Inch
                            // nodes keep the cleared or previous value.
                            foreach (Item Instem12 in OpcuaGroupFormula.Items.Where(t => t.Name == "Inch"))
                            {
                                if (fd.Sequence == Instem12.ServerHandle)
                                {
                                    if (Instem12.Byte == 1)
                                    {
                                        Instem12.Value = (short)Math.Floor(fd.Inch * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                    }
                                    else
                                    {
                                        Instem12.Value = (int)Math.Floor(fd.Inch * (decimal)Math.Pow(10, ScaleProperty.DecimalDigit));
                                    }
                                    break;
                                }
                            }
                        }

                        // 共管项目
                        if (ScaleProperty.SharedPipeline)
                        {
                            // The shared-pipeline flag and the bucket channel slots are only
                            // filled when ScaleProperty.SharedPipeline is set; otherwise they keep
                            // whatever the clearing pass left.
                            foreach (Item Instem13 in OpcuaGroupFormula.Items.Where(t => t.Name == "SharedPipeline"))
                            {
                                if (fd.Sequence == Instem13.ServerHandle)
                                {
                                    if (Instem13.Byte == 1)
                                    {
                                        // The shared-pipeline flag is sent as 1 or 0 in the
                                        // register width of the slot.
                                        Instem13.Value = fd.SharedPipeline ? (short)1 : (short)0;
                                    }
                                    else
                                    {
                                        // Byte 2 slots get an Int32 1 or 0.
                                        Instem13.Value = fd.SharedPipeline ? 1 : 0;
                                    }
                                    break;
                                }
                            }
                            // The node name BacketChannel must match the configured item name
                            // exactly.
                            foreach (Item Instem14 in OpcuaGroupFormula.Items.Where(t => t.Name == "BacketChannel"))
                            {
                                if (fd.Sequence == Instem14.ServerHandle)
                                {
                                    if (Instem14.Byte == 1)
                                    {
                                        short chanel = (short)fd.BucketChannelNO;
                                        Instem14.Value = chanel;

                                    }
                                    else
                                    {
                                        Instem14.Value = fd.BucketChannelNO;

                                    }
                                    break;
                                }
                            }
                        }
                        arrLog = new ArrayList();
                        // Format indexes are out of order on purpose to fit the log layout; index
                        // 9 joins the bucket number and the PLC barrel number.
                        arrLog.Add(string.Format("磅秤:{0},下料顺序号：{12},共管:{14},桶管道号{15},管道号:{1},设置值:{2}，一段变速:{3},落差:{4}，停止重量:{5},允差下限:{6},允差上限:{7},寸动:{13},原料区号:{8},桶号:{9},工单编号:{10},批次:{11} send", ScaleProperty.ScaleType.ToString(), fd.ConduitNo, fd.SetValue, fd.Speed, fd.Drop, fd.StopValue, fd.OverproofDown, fd.OverproofUp, fd.AreaNo, fd.BucketNo + "PLC:" + fd.BarrelNo, MeasuringSection.WorkOrderNo, MeasuringSection.CurrentBatch,fd.Sequence,fd.Inch,fd.SharedPipeline,fd.BucketChannelNO));
                        // One ScaleCommand log entry is written per detail, after all its fields
                        // are set and before anything is sent.
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.ScaleCommand, ScaleProperty.ScaleType.ToString());
                    }
                }
                // The write itself runs on a Task; FormulaWrite returns once the task is started.
                System.Threading.Tasks.Task t2 = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始写入配方数据");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        // The busy flag is set here inside the task, before the timer starts and
                        // the write is sent.
                        isFormulaWrite = false;
                        // Started without a value, so the timeout handler needs none and simply
                        // rebuilds the table by calling FormulaWrite again.
                        DountdownFormula.Start();
                        // All items of the group are written in one call, including cleared and
                        // unchanged ones, so the PLC receives the full table at once.
                        OpcuaGroupFormula.AsyncWrite(OpcuaGroupFormula.Items.ToArray(), 0);
                        arrLog = new ArrayList();
                        arrLog.Add("写入配方数据结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
                    }
                });
                t2.Start();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the formula write is answered; success moves the download handshake on,
        /// failure rebuilds and rewrites the whole table.
        /// </summary>
        private void OpcuaGroupFormula_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // Reset first so the retry below is not refused as still writing.
                isFormulaWrite = true;
                DountdownFormula.Stop();
                // Every returned item must report ResultID true; then the handshake waits for
                // Request OFF, whose handler turns the PC receive point off.
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("配方写入成功,开始获取配方下载 PLC Request OFF");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // After a successful write the PC waits for the PLC to drop Request before
                    // turning its receive point off.
                    PLCRequestHandshakeFormula.GetRequestOFF();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入配方详细资料失败,重写写配方");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    arrLog = new ArrayList();
                    foreach (Item item in ItemValues)
                    {
                        arrLog.Add(string.Format("{0},{1}", item.NodeId, item.StatusCode));
                    }
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.OPC, ScaleProperty.ScaleType.ToString());
                    // A partial failure rewrites the whole formula, not only the failed nodes, and
                    // retries without limit.
                    FormulaWrite();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when no completion arrived in time for the formula write; it frees the busy flag so
        /// the FormulaWrite call below is not turned away.
        /// </summary>
        private void DountdownFormula_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                // No completion came; the timer is not stopped here, so its behaviour after
                // elapsing depends on Dountdown.
                isFormulaWrite = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 写入配方详细资料失败,重写写配方,写入超时");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                FormulaWrite();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        /// <summary>
        /// Called from the formula handshake's ReceiveOFFComplete after the whole download; empty
        /// here so derived classes can act on the end of the download.
        /// </summary>
        protected virtual void ONFormulaWriteComplete()
        {
        }

        #endregion
        #region SCALE->数据上传交握
        /// <summary>
        /// Creates the PLC-started data upload handshake over the DataUpload group and wires the
        /// same four stages as the formula handshake.
        /// </summary>
        private void InitLoadHandshakeDataUpload()
        {
            try
            {
                if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                {
                    // Data upload is PLC-initiated in the same four steps as formula download: PLC
                    // ON, PC ON, PC reads weights, PLC OFF, PC OFF.
                    PLCRequestHandshakeDataUpload = new ZJPLCRepuestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "DataUpload").FirstOrDefault());
                }
                else
                {
                    PLCRequestHandshakeDataUpload = new PLCRepuestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "DataUpload").FirstOrDefault());
                }
                PLCRequestHandshakeDataUpload.DeviceActionComplete += PLCRequestHandshakeDataUpload_DeviceActionComplete;
                PLCRequestHandshakeDataUpload.ReceiveONComplete += PLCRequestHandshakeDataUpload_ReceiveONComplete;
                PLCRequestHandshakeDataUpload.RequestOFFComplete += PLCRequestHandshakeDataUpload_RequestOFFComplete;
                PLCRequestHandshakeDataUpload.ReceiveOFFComplete += PLCRequestHandshakeDataUpload_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the PLC has raised its upload bits; the PC answers by raising its receive
        /// point before reading any weight.
        /// </summary>
        private void PLCRequestHandshakeDataUpload_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 数据上传交握点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());

                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 数据上传 TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // As with the formula, reading the weights waits for ReceiveONComplete rather than
                // starting here.
                PLCRequestHandshakeDataUpload.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Once the receive point is confirmed on, the full weight read starts through
        /// GetDataUpload; its completion calls GetRequestOFF.
        /// </summary>
        private void PLCRequestHandshakeDataUpload_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 数据上传信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // 写数据上传配方成功  获取数据上传
                GetDataUpload();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Reached through GetRequestOFF, which the full read completion calls after the weighing
        /// records have been handed on.
        /// </summary>
        private void PLCRequestHandshakeDataUpload_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 数据上传 Requst OFF Complete,开始写入PC 数据上传OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // Turning the PC point off ends the upload handshake.
                PLCRequestHandshakeDataUpload.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Only logs; the data-received event was already raised in the read completion, so nothing
        /// waits on this last step.
        /// </summary>
        private void PLCRequestHandshakeDataUpload_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 数据上传信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion
        #region SCALE->消息载入
        /// <summary>
        /// Builds the read group for the ConduitWeighing nodes used by the full upload, with its
        /// read completion and retry timer.
        /// </summary>
        private void InitLoadDataUpload()
        {
            try
            {
                // The upload group reads the same ConduitWeighing node set as the per-conduit
                // group below but through a separate group, so a full upload and a single-conduit
                // read do not share one callback.
                OpcuaGroupDataUpload = this.OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "ConduitWeighing").FirstOrDefault());
                OpcuaGroupDataUpload.AsyncReadComplete += OpcuaGroupDataUpload_AsyncReadComplete;
                // Timer for the full read; its elapsed handler is virtual and starts a new read.
                DountdownWeighing = new Dountdown(5);
                DountdownWeighing.TimeElapsedComplete += DountdownWeighing_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// 主动获取数据上传
        /// </summary>
        protected virtual void GetDataUpload()
        {
            // GetDataUpload is virtual, so derived classes can change what happens before or
            // instead of the full read; here it clears the material display and calls GetWeighing.
            try
            {
                // The current-material display is cleared before reading, since the upload marks
                // the end of metering for this section.
                ScaleProperty.TankNo = "";
                ScaleProperty.MaterialNo = "";
                ScaleProperty.MaterialName = "";
                ScaleProperty.SetValue = 0;
                GetWeighing();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Starts one asynchronous read of every item in the upload group, guarded by
        /// isWeighingRead and DountdownWeighing.
        /// </summary>
        private void GetWeighing()
        {
            try
            {
                // A read in flight makes this call return; the pending read's callback or timeout
                // finishes the cycle.
                if (isWeighingRead == false)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("读取称量数据过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    return;
                }
                System.Threading.Tasks.Task t2 = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始读取称量数据");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        // The flag is set inside the task, then the timer starts before the read
                        // is sent, so an answer that never comes still ends in the timeout
                        // handler.
                        isWeighingRead = false;
                        DountdownWeighing.Start();
                        // The whole group is read at once; the handle 0 is not used by the
                        // completion.
                        OpcuaGroupDataUpload.AsyncRead(OpcuaGroupDataUpload.Items.ToArray(), 0);
                        arrLog = new ArrayList();
                        arrLog.Add("读取称量数据结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
                    }
                });
                t2.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the full read is answered; on success it turns the Weight, HighSpeed and
        /// LowSpeed values into fields of the measuring section's details and into weighing
        /// records.
        /// </summary>
        private void OpcuaGroupDataUpload_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // Clear the busy state first so the failure branch can reread immediately.
                isWeighingRead = true;
                DountdownWeighing.Stop();
                // All items must succeed; any failure rereads the whole group and the handshake
                // stays open until it does.
                if (ItemValues != null && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量成功");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // Without a measuring section the weights are read but nothing is stored; the
                    // handshake still continues below.
                    if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                    {
                        List<WeighingRecordModel> lstWeightRecord = new List<WeighingRecordModel>();
                        // Details are matched to items by Sequence equal to ServerHandle, the same
                        // pairing FormulaWrite uses when it sends the table.
                        foreach (FormulaDetailModel fd in MeasuringSection.FormulaDetailModels.OrderBy(s => s.Sequence))
                        {
                            // 读重量
                            foreach (Item item in ItemValues.Where(t => t.Name == "Weight"))
                            {
                                if (fd.Sequence == item.ServerHandle)
                                {
                                    // Weight is always unboxed as int here regardless of Byte,
                                    // scaled by the scale's DecimalDigit: raw 5025 with
                                    // DecimalDigit 1 gives 502.5.
                                    fd.ActualValue = decimal.Parse(((int)item.Value / Math.Pow(10, ScaleProperty.DecimalDigit)).ToString());
                                    // Only the first Weight item with this ServerHandle is used.
                                    break;
                                }
                            }
                            // 读一段速度
                            foreach (Item item in ItemValues.Where(t => t.Name == "HighSpeed"))
                            {
                                if (fd.Sequence == item.ServerHandle)
                                {
                                    // Speed times are cut toward zero by the outer int cast: raw
                                    // 125 on a Byte 2 item with DecimalDigit 1 gives 12.5 and is
                                    // stored as 12.
                                    if (item.Byte == 2)
                                    {
                                        // Speed times use the item's own DecimalDigit and are
                                        // cut to whole seconds.
                                        fd.HighSpeedTime = (int)((int)item.Value / Math.Pow(10, item.DecimalDigit));
                                    }
                                    else
                                    {
                                        fd.HighSpeedTime = (int)((short)item.Value / Math.Pow(10, item.DecimalDigit));
                                    }

                                    break;
                                }
                            }

                            // 读二段速度
                            foreach (Item item in ItemValues.Where(t => t.Name == "LowSpeed"))
                            {
                                // Same conversion as the high speed time, applied to the second
                                // stage.
                                if (fd.Sequence == item.ServerHandle)
                                {
                                    if (item.Byte == 2)
                                    {
                                        fd.LowSpeedTime = (int)((int)item.Value / Math.Pow(10, item.DecimalDigit));
                                    }
                                    else
                                    {
                                        fd.LowSpeedTime = (int)((short)item.Value / Math.Pow(10, item.DecimalDigit));
                                    }

                                    break;
                                }
                            }
                            // Only channels that actually dosed something get a record; a zero or
                            // negative reading is not saved.
                            if (fd.ActualValue > 0)
                            {
                                // WorkOrderNo comes from the detail, while Batch and StepNo come
                                // from the measuring section.
                                WeighingRecordModel k = new WeighingRecordModel();
                                k.WorkOrderNo = fd.WorkOrderNo;
                                // WeighingValue is the ActualValue just read, converted to double.
                                k.WeighingValue = (double)fd.ActualValue;
                                // AreaNo is stored one higher than the PLC value, so the record
                                // numbering starts at 1 where the PLC starts at 0.
                                k.AreaNo = fd.AreaNo + 1;
                                k.Batch = MeasuringSection.CurrentBatch;
                                // BucketNo takes the PLC barrel number, not the detail's BucketNo
                                // text.
                                k.BucketNo = fd.BarrelNo;
                                k.ChannelNo = fd.ChannelNo;
                                k.MaterialNo = fd.MaterialNo;
                                // ScaleNo holds the numeric value of the ScaleType enum as text,
                                // so the record carries a number rather than the member name.
                                k.ScaleNo = ((int)ScaleProperty.ScaleType).ToString();
                                // StepNo stores the section number of the measuring section.
                                k.StepNo = MeasuringSection.Section;
                                // Start time is stored as a text timestamp with milliseconds.
                                k.StartTime = fd.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                k.HighSpeedTime = fd.HighSpeedTime;
                                k.LowSpeedTime = fd.LowSpeedTime;
                                // A null user name is stored as an empty string.
                                k.OperatorID = MachineAttribute.UserName ?? "";
                                lstWeightRecord.Add(k);
                            }
                        }
                        arrLog = new ArrayList();
                        arrLog.Add("保存称量纪录");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        // AddWeighingRecord is inherited; it receives all records of this upload
                        // at once, and the list can be empty.
                        AddWeighingRecord(lstWeightRecord);
                    }
                    // Request OFF is awaited only after the records are handed to the database, so
                    // the PLC cannot start the next upload before this one is stored.
                    PLCRequestHandshakeDataUpload.GetRequestOFF();
                    // Raised even when there is no measuring section, so listeners are told the
                    // upload finished.
                    OnReceiveUpLoadData();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量失败，重新获取");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // A failed full read retries at once and without a limit; the data upload
                    // handshake stays open until a read succeeds.
                    GetWeighing();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Virtual timeout handler; it clears the busy flag and starts a new read without calling
        /// Stop on the timer.
        /// </summary>
        protected virtual void DountdownWeighing_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                isWeighingRead = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 读取称量纪录失败,重写读取称量纪录,读取超时");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                GetWeighing();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        #endregion

        #region Conduit
        /// <summary>
        /// AttributeIndex is compared with each detail's Sequence, so conduit numbers must match
        /// formula sequence numbers for dosing to be tracked.
        /// </summary>
        protected override void Conduit_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                // The combined conduit state is true while any single conduit is active.
                bool[] cValues = ConduitStateValues.Select(v => v.Value).ToArray();
                // ConduitStateValue is the combined state: conduit states false, true, false give
                // true, and all false gives false.
                this.ConduitStateValue.Value = cValues.Count(s => s == true) > 0;
                // A conduit turning on marks the start of dosing for the detail whose Sequence
                // equals the conduit index; turning off triggers a single read of that conduit's
                // weight.
                if (Value == true)
                {
                    // 发送管道下料交握
                    if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                    {
                        // Only the first detail with a matching Sequence is handled, in Sequence
                        // order.
                        foreach (FormulaDetailModel fd in MeasuringSection.FormulaDetailModels.OrderBy(s => s.Sequence))
                        {
                            // 找到对应的管道号
                            if (fd.Sequence == AttributeIndex)
                            {
                                // The start time set when the formula was sent is replaced here
                                // with the moment the conduit actually opened.
                                fd.StartTime = DateTime.Now;
                                // These four display fields show the material now dosing until a
                                // discharge or a data upload clears them.
                                ScaleProperty.TankNo = fd.BucketNo;
                                ScaleProperty.MaterialNo = fd.MaterialNo;
                                ScaleProperty.MaterialName = fd.MaterialName;
                                ScaleProperty.SetValue = (double)fd.SetValue;
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("桶{0}开始计量", fd.BucketNo));
                                arrLog.Add(string.Format("计量顺序{0}", AttributeIndex));
                                arrLog.Add(string.Format("计量原料编号{0}", fd.MaterialNo));
                                arrLog.Add(string.Format("计量原料名称{0}", fd.MaterialName));
                                arrLog.Add(string.Format("计量设定值{0}", fd.SetValue));
                                arrLog.Add(string.Format("开始时间{0}", fd.StartTime));
                                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                                // The derived-class hook runs before the work order details are
                                // marked as metering.
                                ConduitMeasuring(fd);
                                // 计量状态写入配方
                                if (CurrentWorkOrder != null && CurrentWorkOrder.FormulaDetailModels != null)
                                {
                                    // The work order details are shared with other threads, so
                                    // they are updated under their own lock.
                                    lock (CurrentWorkOrder.FormulaDetailModels.LockRefresh)
                                    {
                                        // Every matching work order detail is visited, in Sequence
                                        // order.
                                        foreach (FormulaDetailModel fdWO in CurrentWorkOrder.FormulaDetailModels.OrderBy(s => s.Sequence))
                                        {
                                            // A work order detail matches when scale, batch,
                                            // section and material all agree; several details with
                                            // the same material in one section would all be
                                            // marked.
                                            if (fdWO.ScaleNo == (int)ScaleProperty.ScaleType && fdWO.CurrentBatch == MeasuringSection.CurrentBatch && fdWO.Section == MeasuringSection.Section && fdWO.MaterialNo == fd.MaterialNo)
                                            {
                                                // The state is only raised to Metering here;
                                                // MeteringComplete is set later by the
                                                // single-conduit read completion.
                                                fdWO.MeteringEnum = MeteringEnum.Metering;
                                            }
                                        }
                                    }
                                }

                                // Only the first detail with this Sequence is handled.
                                break;
                            }
                        }
                    }
                }
                else
                {

                    // 落下完成发送读称量交握
                    if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                    {
                        // The closing conduit's weight is read on its own; AttributeIndex widens
                        // from int to long, which the read completion later unboxes.
                        GetConduitWeighing(AttributeIndex);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Hook for derived classes, called when a conduit starts dosing.
        /// </summary>
        protected virtual void ConduitMeasuring(FormulaDetailModel formulaDetailModel)
        {

        }

        #endregion

        #region SCALE->测试
        /// <summary>
        /// Builds a second group from the same ConduitWeighing configuration for single-conduit
        /// reads, with its own read completion.
        /// </summary>
        private void InitLoadConduitWeighing()
        {
            try
            {
                OpcuaGroupConduitWeighing = this.OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "ConduitWeighing").FirstOrDefault());
                OpcuaGroupConduitWeighing.AsyncReadComplete += OpcuaGroupConduitWeighing_AsyncReadComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// 主动向PLC获取单段称量数据
        /// </summary>
        /// <param name="ConduitNo"></param>
        protected override void GetConduitWeighing(long ConduitNo)
        {
            // No busy flag or timer guards this read, so an unanswered read is not retried, and
            // reads for several conduits can be in flight at once.
            try
            {

                arrLog = new ArrayList();
                arrLog.Add(string.Format("开始读取{0}称量数据", ConduitNo));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // Only the Weight node whose ServerHandle equals the conduit number is read.
                List<Item> items = OpcuaGroupConduitWeighing.Items.Where(c => c.ServerHandle == ConduitNo && c.Name == "Weight").ToList();
                // The conduit number is boxed as long and passed as the request handle; the
                // callback unboxes it as long, so the type must stay long.
                OpcuaGroupConduitWeighing.AsyncRead(items.ToArray(), ConduitNo);
                // This entry marks that AsyncRead returned; the weight arrives in
                // OpcuaGroupConduitWeighing_AsyncReadComplete.
                arrLog = new ArrayList();
                arrLog.Add(string.Format("读取{0}称量数据结束", ConduitNo));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Virtual, so derived classes can change how a single conduit reading is stored.
        /// </summary>
        protected virtual void OpcuaGroupConduitWeighing_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {

                // Unboxing requires the handle to be a boxed long; any other boxed type throws
                // here.
                long ConduitNo = (long)requestHandle;
                // A null array or any failed item counts as a failed read.
                if (ItemValues != null && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("读取{0}称量数据成功", ConduitNo));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // Exactly one item is expected; a configuration with zero or several Weight
                    // nodes for one conduit records nothing.
                    if (ItemValues.Count() == 1 && MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                    {
                        foreach (FormulaDetailModel fd in MeasuringSection.FormulaDetailModels.OrderBy(s => s.Sequence))
                        {
                            if (fd.Sequence == ConduitNo)
                            {
                                // This real-time record takes WorkOrderNo from the measuring
                                // section, adds BucketGroupNo and keeps AreaNo as the detail holds
                                // it; the weight is unboxed as int and scaled, so raw 2500 with
                                // DecimalDigit 2 gives 25.
                                WeighingRecordModel weight = new WeighingRecordModel
                                {
                                    WorkOrderNo = MeasuringSection.WorkOrderNo,
                                    ChannelNo = fd.ChannelNo,
                                    Batch = MeasuringSection.CurrentBatch,
                                    StepNo = MeasuringSection.Section,
                                    WeighingValue = double.Parse(((int)ItemValues[0].Value / Math.Pow(10, ScaleProperty.DecimalDigit)).ToString()),
                                    BucketNo = fd.BarrelNo,
                                    AreaNo = fd.AreaNo,
                                    MaterialNo = fd.MaterialNo,
                                    BucketGroupNo = fd.BucketGroupNo,
                                };
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("{0}称量重量{1}", ConduitNo, weight.WeighingValue));
                                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                                // 数据库保存
                                AddWeighingRealTimeValue(weight);
                                // 保存重量在工单配方
                                if (CurrentWorkOrder != null && CurrentWorkOrder.FormulaDetailModels != null)
                                {
                                    // The work order details are changed under their LockRefresh
                                    // lock, as in Conduit_ValueChange.
                                    lock (CurrentWorkOrder.FormulaDetailModels.LockRefresh)
                                    {
                                        foreach (FormulaDetailModel fdWO in CurrentWorkOrder.FormulaDetailModels.OrderBy(s => s.Sequence))
                                        {
                                            if (fdWO.ScaleNo == (int)ScaleProperty.ScaleType && fdWO.CurrentBatch == MeasuringSection.CurrentBatch && fdWO.Section == MeasuringSection.Section && fdWO.MaterialNo == fd.MaterialNo)
                                            {
                                                fdWO.MeteringEnum = MeteringEnum.MeteringComplete;
                                                // The same reading is stored on the work order
                                                // detail and the state moves to complete.
                                                fdWO.ActualValue = decimal.Parse(((int)ItemValues[0].Value / Math.Pow(10, ScaleProperty.DecimalDigit)).ToString());
                                            }
                                        }
                                    }
                                }
                                // Only the first detail with a matching Sequence gets a record.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A failed single-conduit read is only logged, with no retry.
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("读取{0}称量数据失败", ConduitNo));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion
        /// <summary>
        /// Hook that forwards to the base data-received event; derived classes may replace it.
        /// </summary>
        protected virtual void OnReceiveUpLoadData()
        {
            // On_ReceiveData is inherited and receives ScaleProperty.
            On_ReceiveData(ScaleProperty);
        }


        #region SCALE->排料旗标 

        /// <summary>
        /// Builds the DischargeFlag group with both a write and a read completion, and separate
        /// timers for the write and the read-back.
        /// </summary>
        private void InitLoadDischargeFlag()
        {
            try
            {
                this.OpcuaGroupDischargeFlag = this.OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "DischargeFlag").FirstOrDefault());
                this.OpcuaGroupDischargeFlag.AsyncWriteComplete += OpcuaGroupDischargeFlag_AsyncWriteComplete;
                this.OpcuaGroupDischargeFlag.AsyncReadComplete += OpcuaGroupDischargeFlag_AsyncReadComplete;
                // Separate timers guard the write and the read-back so each can retry on its own.
                DountdownDischargeFlag = new Dountdown(5);
                DountdownDischargeFlag.TimeElapsedComplete += DountdownDischargeFlag_TimeElapsedComplete;
                DountdownReadDischargeFlag = new Dountdown(5);
                DountdownReadDischargeFlag.TimeElapsedComplete += DountdownReadDischargeFlag_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// 下料开始
        /// </summary>
        public override void DischargeStart(short value)
        {
            try
            {
                // While a discharge flag write is in flight, further calls are logged and dropped,
                // not queued.
                if (isDischargeFlag == false)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入排料旗标过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    return;
                }
                // The write runs on a Task; DischargeStart returns before the write is sent.
                System.Threading.Tasks.Task t2 = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("PC 开始写入排料旗标值{0}", value));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        // The busy flag is set inside the task, before the timer starts and the
                        // write is sent.
                        isDischargeFlag = false;
                        // The value goes to the countdown so a timeout can rewrite the same value.
                        DountdownDischargeFlag.Start(value);
                        // Each item gets the same value in its register width: Int32 for Byte 2
                        // items, Int16 for all others.
                        foreach (Item item in OpcuaGroupDischargeFlag.Items)
                        {
                            if (item.Byte == 2)
                            {
                                item.Value = Convert.ToInt32(value);
                            }
                            else
                            {
                                item.Value = value;
                            }
                        }
                        // The value is also the request handle, carried to the completion and
                        // read-back for comparison.
                        OpcuaGroupDischargeFlag.AsyncWrite(OpcuaGroupDischargeFlag.Items.ToArray(), value);
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("PC 写入排料旗标值{0}结束", value));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
                    }
                });
                t2.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the discharge flag write is answered; success reads the flag back, failure
        /// writes it again.
        /// </summary>
        private void OpcuaGroupDischargeFlag_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                isDischargeFlag = true;
                DountdownDischargeFlag.Stop();
                // A missing or unparsable handle falls back to 0.
                short value = 0;
                if (requestHandle != null)
                {
                    short.TryParse(requestHandle.ToString(), out value);
                }
                // A null array counts as a failed write here.
                if (ItemValues != null && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入排料旗标 成功");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // 读回来看一下
                    ReadDischargeFlag(value);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入排料旗标 失败");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    arrLog = new ArrayList();
                    foreach (Item item in ItemValues)
                    {
                        arrLog.Add(string.Format("{0},{1}", item.NodeId, item.StatusCode));
                    }
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.OPC, ScaleProperty.ScaleType.ToString());
                    // Write failures retry without limit with the same value.
                    DischargeStart(value);

                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the discharge flag write got no answer in time; the timer is not stopped here.
        /// </summary>
        private void DountdownDischargeFlag_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 写入排料旗标超时");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                isDischargeFlag = true;
                short value;
                // Without the value the timeout cannot retry, so nothing more happens.
                if (ActionEventArgs != null && ActionEventArgs.Count() > 0)
                {
                    short.TryParse(ActionEventArgs[0].ToString(), out value);
                    // The retry uses the value the write timer was started with.
                    DischargeStart(value);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// 读回排料旗标回来看一下 是否写入正确
        /// </summary>
        /// <param name="value"></param>
        private void ReadDischargeFlag(short value)
        {
            try
            {
                // A read-back already in flight makes this call return; its own completion or
                // timeout carries on.
                if (isReadDischargeFlag == false)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("读取排料旗标中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    return;
                }
                System.Threading.Tasks.Task t2 = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("PC 开始读排料旗标值{0}", value));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        isReadDischargeFlag = false;
                        // The timer carries the expected value, so a timeout can read back against
                        // the same value.
                        DountdownReadDischargeFlag.Start(value);
                        // The expected value also travels as the request handle and is compared in
                        // OpcuaGroupDischargeFlag_AsyncReadComplete.
                        OpcuaGroupDischargeFlag.AsyncRead(OpcuaGroupDischargeFlag.Items.ToArray(), value);
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("PC 读排料旗标值{0}结束", value));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
                    }
                });
                t2.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Compares the read-back with the value that was written, and then either reports the flag
        /// as set, writes again or reads again.
        /// </summary>
        private void OpcuaGroupDischargeFlag_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                isReadDischargeFlag = true;
                DountdownReadDischargeFlag.Stop();

                short value = 0;
                if (requestHandle != null)
                {
                    // The expected value comes from the request handle; a missing or unparsable
                    // handle compares against 0.
                    short.TryParse(requestHandle.ToString(), out value);
                }
                // The read needs at least one item and no failed item; anything else counts as a
                // failed read.
                if ((ItemValues != null && ItemValues.Count() >= 1) && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    int refValue;
                    // Only the first item is compared, so the group is expected to hold a single
                    // flag node.
                    if (ItemValues[0].Byte == 2)
                    {
                        // The first item is unboxed by its register width, Int32 for Byte 2 and
                        // Int16 otherwise, and widened to int for the comparison, so written 5 and
                        // read 5 match.
                        refValue = (int)ItemValues[0].Value;
                    }
                    else
                    {
                        refValue = (short)ItemValues[0].Value;
                    }
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("PC 读排料旗标 成功 {0}", refValue));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // Discharge is reported ready only when the read-back equals the written
                    // value; a mismatch writes the flag again.
                    if (refValue == value)
                    {
                        // On_DischargeFlagComplete is inherited; in this class it is raised only
                        // here, after the PLC returned the value that was written.
                        On_DischargeFlagComplete(ScaleProperty);
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("PC 读排料旗标 错误");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        // A mismatch restarts from the write, so the write, its completion and the
                        // read-back all run again.
                        DischargeStart(value);
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 读排料旗标 失败");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    arrLog = new ArrayList();
                    foreach (Item item in ItemValues)
                    {
                        arrLog.Add(string.Format("{0},{1}", item.NodeId, item.StatusCode));
                    }
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.OPC, ScaleProperty.ScaleType.ToString());
                    // A failed read rereads without rewriting.
                    ReadDischargeFlag(value);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Read-back timeout; it repeats only the read, with the value the timer carried.
        /// </summary>
        private void DountdownReadDischargeFlag_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 读排料旗标超时");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                isReadDischargeFlag = true;
                short value;
                if (ActionEventArgs != null && ActionEventArgs.Count() > 0)
                {
                    short.TryParse(ActionEventArgs[0].ToString(), out value);
                    ReadDischargeFlag(value);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }


        #endregion

        #region SCALE->下料开始交握
        /// <summary>
        /// Creates the PC-started discharge handshake over DischargeHandshake; DischargeRun starts
        /// it.
        /// </summary>
        private void InitLoadDischargeRun()
        {
            try
            {
                if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                {
                    PCRequestHandshakeDischargeRun = new ZJPCRequestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "DischargeHandshake").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeDischargeRun = new PCRequestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "DischargeHandshake").FirstOrDefault());
                }
                PCRequestHandshakeDischargeRun.DeviceActionComplete += PCRequestHandshakeDischargeRun_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }


        /// <summary>
        /// 下料开始交握
        /// </summary>
        public override void DischargeRun()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行排料启动交握 Start");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // A missing handshake object leaves the start logged and Discharge unchanged.
                if (PCRequestHandshakeDischargeRun != null)
                {
                    // Discharge is set true after the request is sent; the completion handler
                    // clears it.
                    PCRequestHandshakeDischargeRun.DeviceAction(0);
                    ScaleProperty.Discharge = true;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the PLC finishes the discharge handshake; a scale with a middle bucket goes on
        /// to check weighing, others read the discharge record and report completion.
        /// </summary>
        private void PCRequestHandshakeDischargeRun_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // The display fields for the current material are cleared once the PLC confirms
                // discharge.
                ScaleProperty.Discharge = false;
                ScaleProperty.TankNo = "";
                ScaleProperty.MaterialNo = "";
                ScaleProperty.MaterialName = "";
                ScaleProperty.SetValue = 0;
                arrLog = new ArrayList();
                arrLog.Add("PC 执行排料启动交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // 检查 
                if (ScaleProperty.IsMiddleScale)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("有中间桶，执行检重");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // Check reads the check-scale weight and raises On_CheckComplete once a read
                    // succeeds.
                    Check();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("无中间桶，执行排料完成");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());

                    // The record read is asynchronous, so completion is raised before the
                    // discharge time and zero reading arrive.
                    ReadDischargeCompletePLCValue();
                    
                    // On_DischargeComplete is inherited and receives ScaleProperty.
                    On_DischargeComplete(ScaleProperty);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion


        #region 检重
        /// <summary>
        /// Builds the CheckScale read group, its read completion and its timeout.
        /// </summary>
        private void InitLoadCheckScale()
        {
            try
            {
                this.OpcuaGroupCheckScale = this.OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "CheckScale").FirstOrDefault());
                OpcuaGroupCheckScale.AsyncReadComplete += OpcuaGroupCheckScale_AsyncReadComplete;
                DountdownCheckScale = new Dountdown(5);
                DountdownCheckScale.TimeElapsedComplete += DountdownCheckScale_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        /// <summary>
        /// 主动获取检重称量
        /// </summary>
        public void Check()
        {
            try
            {
                // A check read in flight makes this call return; its callback or timeout
                // continues.
                if (isCheckScale == false)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("读取检重重量过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    return;
                }
                System.Threading.Tasks.Task t2 = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始读取检重重量");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                        // The flag is set inside the task, then the timer starts before the read
                        // is sent.
                        isCheckScale = false;
                        DountdownCheckScale.Start();

                        OpcuaGroupCheckScale.AsyncRead(OpcuaGroupCheckScale.Items.ToArray(), 0);
                        arrLog = new ArrayList();
                        arrLog.Add("读取检重重量结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
                    }
                });
                t2.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the check-scale read is answered; success totals the section and saves a
        /// recheck record, failure reads again.
        /// </summary>
        private void OpcuaGroupCheckScale_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                isCheckScale = true;
                DountdownCheckScale.Stop();
                if (ItemValues != null && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取检重重量成功");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                    {

                        // 记录磅称重量
                        ScaleProperty.TotalMeteringValue = (double)MeasuringSection.FormulaDetailModels.Sum(w => w.ActualValue);
                        // The record holds three numbers: the summed set values, the summed
                        // metered ActualValue, and the check-scale reading of the first item,
                        // unboxed as int and scaled by that item's DecimalDigit, so raw 10250 with
                        // DecimalDigit 2 gives 102.5.
                        WeighingRecheckRecordModel weight = new WeighingRecheckRecordModel
                        {
                            WorkOrderNo = MeasuringSection.WorkOrderNo,
                            Batch = MeasuringSection.CurrentBatch,
                            ScaleNo = (int)ScaleProperty.ScaleType,
                            StepNo = MeasuringSection.Section,
                            SettingValue = (double)MeasuringSection.FormulaDetailModels.Sum(w => w.SetValue),
                            WeighingValue = ScaleProperty.TotalMeteringValue,
                            RecheckingValue = double.Parse(((int)ItemValues[0].Value / Math.Pow(10, ItemValues[0].DecimalDigit)).ToString())
                        };
                        // AddWeighingRecheckRecord is inherited and receives this single record.
                        AddWeighingRecheckRecord(weight);
                    }
                    // Check completion is raised even without a measuring section, with no record
                    // saved.
                    On_CheckComplete(ScaleProperty);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取检重重量失败，重新获取");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                    // Failed reads retry without limit.
                    Check();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Check-read timeout; it clears the flag and reads again without calling Stop on the
        /// timer.
        /// </summary>
        private void DountdownCheckScale_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                isCheckScale = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 读取检重重量失败,重写读取检重重量,读取超时");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                Check();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion

        #region SCALE->中间桶下料开始交握
        /// <summary>
        /// Creates the PC-started middle bucket discharge handshake over MiddleDischargeHandshake;
        /// MiddleDischargeRun starts it.
        /// </summary>
        private void InitLoadMiddleDischargeRun()
        {
            try
            {
                if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                {
                    PCRequestHandshakeMiddleDischargeRun = new ZJPCRequestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "MiddleDischargeHandshake").FirstOrDefault());
                }
                else
                {
                    PCRequestHandshakeMiddleDischargeRun = new PCRequestHandshake(this.OpcuaSession, OpcServer.Groups.Where(n => n.Name == "MiddleDischargeHandshake").FirstOrDefault());
                }
                PCRequestHandshakeMiddleDischargeRun.DeviceActionComplete += PCRequestHandshakeMiddleDischargeRun_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }


        /// <summary>
        /// 中间桶下料开始交握
        /// </summary>
        public override void MiddleDischargeRun()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行中间桶排料交握 Start");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                if (PCRequestHandshakeMiddleDischargeRun != null)
                {
                    PCRequestHandshakeMiddleDischargeRun.DeviceAction(0);
                    // MiddleDischarge is set true after the request is sent and cleared again by
                    // the completion handler.
                    ScaleProperty.MiddleDischarge = true;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Runs when the PLC finishes the middle bucket discharge; it logs the middle scale reading
        /// against MiddleScaleZero, starts the record read and reports completion.
        /// </summary>
        private void PCRequestHandshakeMiddleDischargeRun_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // The metered total is cleared once the middle bucket has emptied.
                ScaleProperty.TotalMeteringValue = 0;
                ScaleProperty.MiddleDischarge = false;
                arrLog = new ArrayList();
                arrLog.Add("PC 执行中间桶排料交握 Complete");
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                arrLog = new ArrayList();
                // The reading and the zero setting are only logged side by side; no comparison
                // between them is made here.
                arrLog.Add(string.Format("中间桶读数:{0},中间桶零点设定值为:{1}", ScaleProperty.MiddleScaleValue, ScaleProperty.MiddleScaleZero));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());

                // Asynchronous read; completion is raised before the record arrives.
                ReadMiddleDischargeCompletePLCValue();
                
                // On_MiddleDischargeComplete is inherited and receives ScaleProperty.
                On_MiddleDischargeComplete(ScaleProperty);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion

        #region SCALE->记录 下料完成时间 及 零点读数 20180408
        /// <summary>
        /// Builds the read group for the main bucket's DischargeTotalTime and DischargeZeroReading
        /// nodes.
        /// </summary>
        private void InitLoadDischargeComplete()
        {
            try
            {
                OpcuaGroupDischargeComplete = this.OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "DischargeCompleteRecord").FirstOrDefault());
                // ReadDischargeCompletePLCValue starts this read, and this handler turns the
                // answer into a record.
                OpcuaGroupDischargeComplete.AsyncReadComplete += OpcuaGroupDischargeComplete_AsyncReadComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        /// <summary>
        /// 读取 PLC 上的排料时间及零点读数
        /// </summary>
        private void ReadDischargeCompletePLCValue()
        {
            try
            {
                // Called after the discharge handshake of a scale without a middle bucket; no busy
                // flag or timer guards it, so a lost answer is not retried.
                arrLog = new ArrayList();
                arrLog.Add(string.Format("读排料时间及零点读数开始"));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // The 0 handle is not used by the callback.
                OpcuaGroupDischargeComplete.AsyncRead(OpcuaGroupDischargeComplete.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        /// <summary>
        /// Converts the discharge time and zero reading to unit values and saves them as one
        /// discharge complete record for the main bucket.
        /// </summary>
        private void OpcuaGroupDischargeComplete_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            // The log list is created before the try so both branches add to the same list.
            arrLog = new ArrayList();
            try
            {
                // Converted values are stored back on the group's own items, not on the returned
                // ones, and then read for the record.
                Item itemTotalTime = OpcuaGroupDischargeComplete.Items.Where(t => t.Name == "DischargeTotalTime").FirstOrDefault();
                // Both group items are looked up by Name; if either name is missing from the
                // configuration, the handle comparison below throws and the catch logs it.
                Item itemZero = OpcuaGroupDischargeComplete.Items.Where(t => t.Name == "DischargeZeroReading").FirstOrDefault();

                // A null array, an empty array or any failed item skips the record.
                if (ItemValues != null && ItemValues.Count() >= 1 && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    foreach (Item item in ItemValues)
                    {
                        // Items are matched by ClientHandle, so the two configured nodes need
                        // distinct handles.
                        if (itemTotalTime.ClientHandle == item.ClientHandle)
                        {
                            // Time is scaled by that item's DecimalDigit: raw 125 with 1 gives
                            // 12.5.
                            if (item.Byte == 2)
                                itemTotalTime.Value = (Convert.ToDouble(Convert.ToInt32(item.Value) / Math.Pow(10, itemTotalTime.DecimalDigit)));
                            else
                                itemTotalTime.Value = (Convert.ToDouble(Convert.ToInt16(item.Value) / Math.Pow(10, itemTotalTime.DecimalDigit)));
                        }
                        else if (itemZero.ClientHandle == item.ClientHandle)
                        {
                            // The zero reading is converted like the time: raw -15 on a 16-bit
                            // item with DecimalDigit 1 gives -1.5.
                            if (item.Byte == 2)
                                itemZero.Value = (Convert.ToDouble(Convert.ToInt32(item.Value) / Math.Pow(10, itemZero.DecimalDigit)));
                            else
                                itemZero.Value = (Convert.ToDouble(Convert.ToInt16(item.Value) / Math.Pow(10, itemZero.DecimalDigit)));
                        }
                        else { }
                    }
                    //将读到的数据保存到数据库中
                    DischargeCompleteRecordModel model = new DischargeCompleteRecordModel();
                    // The main bucket record uses the measuring section, since the discharge
                    // belongs to the batch just weighed.
                    model.WorkOrderNo = MeasuringSection.WorkOrderNo;
                    model.OrderBatchNum = MeasuringSection.CurrentBatch;
                    model.Section = MeasuringSection.Section;
                    model.ScaleType = (int)ScaleProperty.ScaleType;
                    // IsMiddleBucket 0 marks the main bucket; the middle bucket handler writes 1.
                    model.IsMiddleBucket = 0;
                    model.DischargeTotalTime = Convert.ToDecimal(itemTotalTime.Value);
                    // Convert.ToDecimal takes the double stored above; an item that was not in the
                    // returned array keeps whatever Value the group item held before.
                    model.DischargeZeroReading = Convert.ToDecimal(itemZero.Value);
                    arrLog.Add(string.Format("工单：{0}，批次：{1}，称：{2}，段：{3}，排料时间：{4}，零点读数：{5}。"
                        , model.WorkOrderNo, model.OrderBatchNum, model.ScaleType, model.Section, model.DischargeTotalTime, model.DischargeZeroReading));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());

                    // AddDischargeCompleteRecord is inherited and receives the finished record.
                    AddDischargeCompleteRecord(model);
                }
                else
                {
                    // A failed read is only logged; no record is saved and no retry is made.
                    arrLog.Add("读磅秤排料时间及零点读数PLC值失败。");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion

        #region SCALE->记录 中间桶下料完成时间 及 零点读数 20180408
        /// <summary>
        /// Builds the read group for the middle bucket's discharge time and zero reading nodes.
        /// </summary>
        private void InitLoadMiddleDischargeComplete()
        {
            try
            {
                OpcuaGroupMiddleDischargeComplete = this.OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "MiddleDischargeCompleteRecord").FirstOrDefault());
                OpcuaGroupMiddleDischargeComplete.AsyncReadComplete += OpcuaGroupMiddleDischargeComplete_AsyncReadComplete;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        /// <summary>
        /// 读取 PLC 上的排料时间及零点读数
        /// </summary>
        private void ReadMiddleDischargeCompletePLCValue()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("读中间桶排料时间及零点读数开始"));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                // Called after the middle bucket handshake; like the main bucket read it has no
                // busy flag or timer.
                OpcuaGroupMiddleDischargeComplete.AsyncRead(OpcuaGroupMiddleDischargeComplete.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        /// <summary>
        /// Follows the main bucket handler step for step, but with the middle bucket's group,
        /// StaySection in place of MeasuringSection, and IsMiddleBucket 1.
        /// </summary>
        private void OpcuaGroupMiddleDischargeComplete_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            arrLog = new ArrayList();
            try
            {
                Item itemTotalTime = OpcuaGroupMiddleDischargeComplete.Items.Where(t => t.Name == "DischargeTotalTime").FirstOrDefault();
                Item itemZero = OpcuaGroupMiddleDischargeComplete.Items.Where(t => t.Name == "DischargeZeroReading").FirstOrDefault();

                if (ItemValues != null && ItemValues.Count() >= 1 && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    foreach (Item item in ItemValues)
                    {
                        if (itemTotalTime.ClientHandle == item.ClientHandle)
                        {
                            if (item.Byte == 2)
                                itemTotalTime.Value = (Convert.ToDouble(Convert.ToInt32(item.Value) / Math.Pow(10, itemTotalTime.DecimalDigit)));
                            else
                                itemTotalTime.Value = (Convert.ToDouble(Convert.ToInt16(item.Value) / Math.Pow(10, itemTotalTime.DecimalDigit)));
                        }
                        else if (itemZero.ClientHandle == item.ClientHandle)
                        {
                            if (item.Byte == 2)
                                itemZero.Value = (Convert.ToDouble(Convert.ToInt32(item.Value) / Math.Pow(10, itemZero.DecimalDigit)));
                            else
                                itemZero.Value = (Convert.ToDouble(Convert.ToInt16(item.Value) / Math.Pow(10, itemZero.DecimalDigit)));
                        }
                        else { }
                    }
                    //将读到的数据保存到数据库中
                    DischargeCompleteRecordModel model = new DischargeCompleteRecordModel();
                    // The middle bucket record uses StaySection, the section held in the middle
                    // bucket, not the one being measured.
                    model.WorkOrderNo = StaySection.WorkOrderNo;
                    model.OrderBatchNum = StaySection.CurrentBatch;
                    model.Section = StaySection.Section;
                    model.ScaleType = (int)ScaleProperty.ScaleType;
                    // IsMiddleBucket 1 separates this record from the main bucket's record, which
                    // uses 0.
                    model.IsMiddleBucket = 1;
                    model.DischargeTotalTime = Convert.ToDecimal(itemTotalTime.Value);
                    model.DischargeZeroReading = Convert.ToDecimal(itemZero.Value);
                    arrLog.Add(string.Format("中间桶 ， 工单：{0}，批次：{1}，称：{2}，段：{3}，排料时间：{4}，零点读数：{5}。"
                        , model.WorkOrderNo, model.OrderBatchNum, model.ScaleType, model.Section, model.DischargeTotalTime, model.DischargeZeroReading));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());

                    // The middle bucket record goes through the same AddDischargeCompleteRecord as
                    // the main bucket one.
                    AddDischargeCompleteRecord(model);
                }
                else
                {
                    arrLog.Add("读中间桶排料时间及零点读数PLC值失败。");
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.MainProcess, ScaleProperty.ScaleType.ToString());
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
        #endregion
        /// <summary>
        /// Only the six busy flags are reset here; the Dountdown timers are not stopped by this
        /// method.
        /// </summary>
        protected override void ResetDispose()
        {
            try
            {
                // All busy flags are reset so that a restart is not blocked by a request whose
                // callback never arrived.
                isCheckScale = true;
                isDischargeFlag = true;
                isFormulaWrite = true;
                isMeasurementFlag = true;
                isReadDischargeFlag = true;
                isWeighingRead = true;
                // Base reset runs after the flags are cleared.
                base.ResetDispose();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }

        /// <summary>
        /// Only the session is disposed; the busy flags, timers and event handlers of this object
        /// are left as they are.
        /// </summary>
        public override void OpcDispose()
        {
            try
            {
                if (OpcuaSession != null)
                {
                    // Disposing the session ends all groups and subscriptions built on it.
                    OpcuaSession.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.OPC);
            }
        }
    }
}

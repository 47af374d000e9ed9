/*
 * Adapts the mixer controller to this mixer model. It copies PLC data-change notifications into
 * shared state objects, writes a work order's process steps to the PLC, and stores process
 * parameters and sampled readings in the database. Incoming OPC UA items are routed by client
 * handle into the real-time process, valve-state, property and handshake objects, under a lock.
 * ProcessWrite zero-fills the process item group, fills the slots whose server handle matches a
 * step serial number, then clears isProcessWrite and sends the write on a background task.
 * InitProcessAttributeTemp must fill the attribute template before OnMixerProcessParameter can
 * build records, because that method makes one record per displayed step and template key.
 */
using ControllerLib.Business.Component;
using ControllerLib.Business.Model;
using ControllerLib.DataBase.Implement.Database;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// H20炼胶机逻辑
    /// </summary>
    public class HMixerEx : MixerEx
    {
        /// <summary>
        /// 握手信号同步锁
        /// </summary>
        private object HandshakeSubscription = new object();
        /// <summary>
        /// H20炼胶机
        /// </summary>
        /// <param name="systemConfig"></param>
        /// <param name="OPCConfig"></param>
        /// <param name="OpcServer"></param>
        /// <param name="LanguageDic"></param>
        public HMixerEx(Dictionary<string, string> systemConfig, IOpcuaConfig OPCConfig, Opc.Ua.Reference.Client.Device.Server OpcServer, Dictionary<string, Hashtable> LanguageDic):base(systemConfig,OPCConfig,OpcServer,LanguageDic)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
            }
        }

        /// <summary>
        /// 更新显示语言
        /// </summary>
        public override void UpdateShowProcessLanguage()
        {
            // Every path out of this method is protected. Any failure, including one raised by the
            // base implementation, is written to the module error log and is not passed to the
            // caller.
            try
            {
                // The base update runs first and the high/low speed messages are overlaid
                // afterwards. For that field, the text set here is the last one written.
                base.UpdateShowProcessLanguage();
                //加载相应的语言
                if (systemConfig.ContainsKey("Language") 
                    && LanguageDic != null
                    && LanguageDic.ContainsKey(systemConfig["Language"]))
                {
                    // Reached only when systemConfig names a language and LanguageDic holds a
                    // table for that language. Otherwise only the base update takes effect. The
                    // Hashtable maps word codes to display strings.
                    Hashtable ht = LanguageDic[systemConfig["Language"]];
                    // A missing work order or a null step list leaves the messages unchanged
                    // instead of throwing.
                    if (CurrentWorkOrder != null && CurrentWorkOrder.ShowProcessModels != null)
                    {
                        if (CurrentWorkOrder.ShowProcessModels.Count > 0)
                        {
                            foreach (var item in CurrentWorkOrder.ShowProcessModels)
                            {
                                //加载相应的机型动态语言
                                if (ht.ContainsKey(item.HighLowSpeedWordCode))
                                {
                                    // A message is replaced only when the step's word code is a
                                    // key in the language table, so codes without a translation
                                    // keep their current text. A null word code makes
                                    // Hashtable.ContainsKey throw, which ends the loop and leaves
                                    // the remaining steps untranslated.
                                    item.HighLowSpeedMassage = ht[item.HighLowSpeedWordCode].ToString();
                                    continue;
                                }
                                else
                                {
                                    item.HighLowSpeedMassage = item.HighLowSpeedMassage;
                                }


                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
            }

        }
        /// <summary>
        /// 握手信号、状态数据更新
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        public override void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            try
            {
                // The lock serializes overlapping data-change callbacks. All fields from one batch
                // are applied before another batch starts, so the state objects never mix halves
                // of two notifications.
                lock (HandshakeSubscription)
                {
                    foreach (var item in values)
                    {
                        // Only items whose ResultID is true are applied. Any other item is
                        // skipped, and the state field it feeds keeps its previous value.
                        if (item.ResultID != true)
                            continue;

                        // ClientHandle is compared with the integer value of each
                        // ConstantHandshake member. A handle with no case falls through to default
                        // and is ignored.
                        switch (item.ClientHandle)
                        {

                            #region 设备PLC状态
                            case (int)ConstantHandshake.PLCError:
                                // The (bool) casts unbox item.Value, so they need a boxed Boolean.
                                // Any other payload throws, and because the catch sits outside the
                                // loop, the rest of the batch is then skipped.
                                MixerProperty.PLCError = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PLCRun:
                                MixerProperty.Running = (bool)item.Value;
                                // The run bit goes to both MixerProperty and
                                // RunningHandshakeValue, so readers of either object see the same
                                // state.
                                RunningHandshakeValue.SinglePoint = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PLCReady:
                                MixerProperty.Ready = (bool)item.Value;
                                break;
                            #endregion

                            #region 实时工艺Attribute--10-20
                            case (int)ConstantHandshake.ProcessNumber:
                                if (item.Byte == 1)
                                {
                                    // item.Byte selects the register width: 1 is unboxed as a
                                    // 16-bit short and 2 as a 32-bit int. Any other width leaves
                                    // SN unchanged. ActionRunningModes below follows the same
                                    // rule.
                                    MixerRealTimeProcess.SN = (short)item.Value;
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.SN = (int)item.Value;
                                }
                                break;

                            case (int)ConstantHandshake.ActionRunningModes:
                                if (item.Byte == 1)
                                {
                                    MixerRealTimeProcess.Type = (short)item.Value;
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.Type = (int)item.Value;
                                }
                                break;

                            case (int)ConstantHandshake.CurrentTemperature:
                                if (item.Byte == 1)
                                {
                                    // The raw integer is scaled by 10^DecimalDigit, turned into
                                    // text, and parsed back into a decimal. For example, raw 853
                                    // with DecimalDigit 1 gives 853 / 10 = 85.3, then "85.3", then
                                    // 85.3m. Both ToString and decimal.Parse use the current
                                    // culture, so the round trip keeps its decimal separator.
                                    MixerRealTimeProcess.ActualTemperature = decimal.Parse(((Int16)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    // Same scaling for a 32-bit register. For example, raw 123456
                                    // with DecimalDigit 2 becomes 1234.56m.
                                    MixerRealTimeProcess.ActualTemperature = decimal.Parse(((Int32)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;

                            case (int)ConstantHandshake.CurrentCurrent:
                                if (item.Byte == 1)
                                {
                                    // Current uses the same width and scaling rule. For example,
                                    // raw 1205 with DecimalDigit 2 gives 12.05.
                                    MixerRealTimeProcess.ActualCurrent = decimal.Parse(((Int16)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualCurrent = decimal.Parse(((Int32)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;

                            case (int)ConstantHandshake.CurrentMixingTime:
                                if (item.Byte == 1)
                                {
                                    // Mixing time follows the same rule. With DecimalDigit 0 the
                                    // raw count is stored unchanged, for example 90 becomes 90.
                                    MixerRealTimeProcess.ActualMixingTime = decimal.Parse(((Int16)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                else if (item.Byte == 2)
                                {
                                    MixerRealTimeProcess.ActualMixingTime = decimal.Parse(((Int32)item.Value / Math.Pow(10, item.DecimalDigit)).ToString());
                                }
                                break;
                            #endregion

                            #region 文件阀门状态--0
                            case (int)ConstantHandshake.StateFeedingDoorOpen:
                                MixerValveState.FeedingDoorOpenEnough = (bool)item.Value;
                                break;

                            case (int)ConstantHandshake.StateDischargeDoorOpen:
                                MixerValveState.OpenDischargeDoorEnough = (bool)item.Value;
                                break;

                            case (int)ConstantHandshake.StateOperatingMode:
                                // The operating-mode bit is copied into both the valve-state model
                                // and MixerProperty.Auto.
                                MixerValveState.MixerControlMode = (bool)item.Value;
                                MixerProperty.Auto = (bool)item.Value;
                                break;

                            case (int)ConstantHandshake.StateStartingMode:
                                MixerValveState.HostMotorRun = (bool)item.Value;
                                break;

                            case (int)ConstantHandshake.StatePauseRunning:
                                // The pause bit is stored in three places: the property model, the
                                // valve state and the pause handshake value. All three always hold
                                // the same reading after this case.
                                MixerProperty.Pause = (bool)item.Value;
                                MixerValveState.MixerPause = (bool)item.Value;
                                PauseHandshakeValue.SinglePoint = (bool)item.Value;
                                break;


                            case (int)ConstantHandshake.StateHighLowSpeed:
                                MixerValveState.HighLowSpeedValue = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.StateHighMixerCoverOpen:
                                MixerValveState.HighMixerCoverOpenEnough = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.StateHighMixerPause:
                                MixerValveState.HighMixerPauseNoOpt = (bool)item.Value;
                                break;
                            #endregion

                            #region 胶料信息握手 -- 100
                            case (int)ConstantHandshake.PLCStart:
                                // Each handshake group feeds the Start, Request, Receive and
                                // Complete flags of one handshake object. The groups below repeat
                                // this four-flag pattern for the host call, dosing call and PC
                                // command handshakes, each with its own object.
                                PLCRequestHandshakeDataUpload.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PLCRequest:
                                PLCRequestHandshakeDataUpload.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PCReceive:
                                PLCRequestHandshakeDataUpload.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PLCComplete:
                                PLCRequestHandshakeDataUpload.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion

                            #region Host Call Up 200
                            case (int)ConstantHandshake.HostCallUpStart:
                                PLCRequestHandshakeHostCALL.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.HostCallUpRequest:
                                PLCRequestHandshakeHostCALL.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.HostCallUpReceive:
                                PLCRequestHandshakeHostCALL.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.HostCallUpComplete:
                                PLCRequestHandshakeHostCALL.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion

                            #region 呼叫加料信号握手 300
                            case (int)ConstantHandshake.UpCallDosingSignalStart:
                                PLCRequestHandshakeRubberCALL.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.UpCallDosingSignalRequest:
                                PLCRequestHandshakeRubberCALL.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.UpCallDosingSignalReceive:
                                PLCRequestHandshakeRubberCALL.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.UpCallDosingSignalOver:
                                PLCRequestHandshakeRubberCALL.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion

                            #region PC工艺启动命令 400
                            // The PC command groups (process run, restart, end, cancel,
                            // pause/continue) are stored the same way. The four flags the PLC
                            // reports are copied into the handshake object of the same name.
                            case (int)ConstantHandshake.PcCmdProcessRunStart:
                                PCRequestHandshakeProcessRun.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessRunRequest:
                                PCRequestHandshakeProcessRun.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessRunReceive:
                                PCRequestHandshakeProcessRun.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessRunComplete:
                                PCRequestHandshakeProcessRun.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion

                            #region  PC工艺重启命令 500
                            case (int)ConstantHandshake.PcCmdProcessRestartStart:
                                PCRequestHandshakeRestart.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessRestartRequest:
                                PCRequestHandshakeRestart.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessRestartReceive:
                                PCRequestHandshakeRestart.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessRestartComplete:
                                PCRequestHandshakeRestart.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion

                            #region PC工艺结束命令 600
                            case (int)ConstantHandshake.PcCmdProcessOverStart:
                                PCRequestHandshakeProcessEnd.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessOverRequest:
                                PCRequestHandshakeProcessEnd.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessOverReceive:
                                PCRequestHandshakeProcessEnd.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdProcessOverComplete:
                                PCRequestHandshakeProcessEnd.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion

                            #region PC工艺取消命令 700
                            case (int)ConstantHandshake.PcCmdCancelStart:
                                PCRequestHandshakeProcessCancel.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdCancelRequest:
                                PCRequestHandshakeProcessCancel.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdCancelReceive:
                                PCRequestHandshakeProcessCancel.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdCancelComplete:
                                PCRequestHandshakeProcessCancel.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion

                            #region PC工艺暂停继续命令 800
                            case (int)ConstantHandshake.PcCmdPauseContinueStart:
                                PCRequestHandshakeProcessContinue.handshakeValue.Start = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdPauseContinueRequest:
                                PCRequestHandshakeProcessContinue.handshakeValue.Request = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdPauseContinueReceive:
                                PCRequestHandshakeProcessContinue.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case (int)ConstantHandshake.PcCmdPauseContinueComplete:
                                PCRequestHandshakeProcessContinue.handshakeValue.Complete = (bool)item.Value;
                                break;
                            #endregion
        
                            // Handles outside every region are ignored. Adding a new signal needs
                            // both a ConstantHandshake member and a case here.
                            default:
                                break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here ends the whole batch. Items after the failing one are not
                // applied, and the state keeps their previous values until the next notification.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
            }
        }

        /// <summary>
        /// 写入工艺数据
        /// </summary>
        public override void ProcessWrite()
        {
            try
            {
                // While isProcessWrite is false, a call only logs that a write is in progress and
                // returns. It does not queue a second write.
                if (!isProcessWrite)
                {
                    arrLog = new ArrayList();
                    arrLog.Add($"写入工艺过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.PLC, "Mixer");
                    return;
                }

                //混炼机累计计数写0
                short i0_Counter = 0;
                // Two zero constants of different widths let the reset pass box the exact type
                // each register expects: short for Byte 1 and int for Byte 2.
                int i2_Counter = 0;

                // Every item in the process group is first reset to zero. Slots not covered by any
                // step of the current work order are therefore written as 0, not with values left
                // from the previous order. Items with another Byte value are not touched.
                foreach (var item in OpcuaGroupProcess.Items)
                {
                    switch (item.Byte)
                    {
                        case 1: item.Value = i0_Counter; break;
                        case 2: item.Value = i2_Counter; break;
                        default: break;
                    }

                }
                // If MixerProcessModels is null, nothing is sent and isProcessWrite stays true,
                // because the flag is cleared only inside this block. A null CurrentWorkOrder
                // throws instead and is logged by the outer catch.
                if (CurrentWorkOrder.MixerProcessModels != null)
                {
                    // Steps are processed in ascending SN order. For each step, every group item
                    // whose ServerHandle equals that SN receives the step value that matches the
                    // item's Type code.
                    foreach (var ProcessItem in CurrentWorkOrder.MixerProcessModels.OrderBy(sn=>sn.SN))
                    {
                        foreach (var my in OpcuaGroupProcess.Items.Where(sh => sh.ServerHandle == ProcessItem.SN))
                        {
                            // The item's Type string picks which step field fills the register.
                            // Codes not listed keep the zero written in the reset pass.
                            switch (my.Type)
                            {
                                case "1":

                                    if (my.Byte == 1)
                                    {
                                        my.Value = (short)ProcessItem.Type;
                                    }
                                    else if (my.Byte == 2)
                                    {
                                        my.Value = ProcessItem.Type;
                                    }

                                    break;
                                case "2":

                                    if (my.Byte == 1)
                                    {
                                        // The set time is scaled up and floored before the integer
                                        // cast. For example, 12.35 with DecimalDigit 1 becomes
                                        // 123.5, which floors to 123. Converting a decimal that
                                        // does not fit Int16 or Int32 throws OverflowException,
                                        // which aborts the whole write before the flag is cleared.
                                        my.Value = (Int16)Math.Floor(ProcessItem.MixingTime * (decimal)Math.Pow(10, my.DecimalDigit));
                                    }
                                    else if (my.Byte == 2)
                                    {
                                        my.Value = (int)Math.Floor(ProcessItem.MixingTime * (decimal)Math.Pow(10, my.DecimalDigit));
                                    }

                                    break;
                                case "3":

                                    if (my.Byte == 1)
                                    {
                                        // The set temperature uses the same floor-and-scale rule.
                                        // For example, 85.67 with DecimalDigit 1 becomes 856.7,
                                        // which floors to 856.
                                        my.Value = (Int16)Math.Floor(ProcessItem.Temperature * (decimal)Math.Pow(10, my.DecimalDigit));
                                    }
                                    else if (my.Byte == 2)
                                    {
                                        my.Value = (int)Math.Floor(ProcessItem.Temperature * (decimal)Math.Pow(10, my.DecimalDigit));
                                    }

                                    break;
                                case "4":
                                    if (my.Byte == 1)
                                    {
                                        my.Value = (short)ProcessItem.HighLowSpeed;
                                    }
                                    else if (my.Byte == 2)
                                    {
                                        my.Value = ProcessItem.HighLowSpeed;
                                    }
                                    break;
                                case "6":

                                    if (my.Byte == 1)
                                    {
                                        my.Value = (short)ProcessItem.Condition;
                                    }
                                    else if (my.Byte == 2)
                                    {
                                        my.Value = ProcessItem.Condition;
                                    }
                                    break;
                                case "10":

                                    if (my.Byte == 1)
                                    {
                                        // DischargeScale is held as text and parsed at the
                                        // register width. Text that is null, non-numeric or out of
                                        // range throws, and the write is abandoned with
                                        // isProcessWrite still true.
                                        my.Value = Int16.Parse(ProcessItem.DischargeScale);
                                    }
                                    else if (my.Byte == 2)
                                    {
                                        my.Value = Int32.Parse(ProcessItem.DischargeScale);
                                    }
                                    break;
                                case "11":

                                    if (my.Byte == 1)
                                    {
                                        // The step's own serial number is written back into the
                                        // register whose handle matched it.
                                        my.Value = (short)ProcessItem.SN;
                                    }
                                    else if (my.Byte == 2)
                                    {
                                        my.Value = ProcessItem.SN;
                                    }

                                    break;
                                default: break;
                            }

                        }

                    }
                    // The write runs on a separate task so the caller is not blocked. The flag is
                    // cleared before the task starts, which blocks new writes from then on; the
                    // countdown is started before the asynchronous write is issued.
                    isProcessWrite = false;
                    // The task is created here and started further down, so the flag is already
                    // false when it runs. A second call arriving during the write hits the guard
                    // at the top and returns.
                    Task t1 = new Task(() =>
                    {
                        try
                        {
                            // arrLog is a shared field. It is replaced by a new list before each
                            // log call, so the task and other callers each pass their own list to
                            // WriteReadmeLog.
                            arrLog = new ArrayList();
                            arrLog.Add($"开始写入工艺数据");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.PLC, "Mixer");

                            //暂停写入工艺倒计时
                            DountdownProcess.Start();
                            //异步写入工艺数据到PLC
                            OpcuaGroupProcess.AsyncWrite(OpcuaGroupProcess.Items.ToArray(), 0);

                            // This entry is written once AsyncWrite has returned.
                            arrLog = new ArrayList();
                            arrLog.Add($"写入工艺数据结束");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.PLC, "Mixer");

                        }
                        catch (Exception ex)
                        {
                            // Exceptions raised inside the task are caught and logged here. The
                            // outer catch cannot see them once t1.Start has returned.
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
                        }
                       
                    });
                    t1.Start();


                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
            }
        }

        /// <summary>
        /// 添加工艺操作日志记录
        /// </summary>
        protected override void OnMixerProcessParameter()
        {
            try
            {
                // Records are collected first and inserted in one call at the end, so a failure
                // while building them inserts nothing for this run.
                List<ProcessTypeRecordModel> insertProcessTypeRecordModels = new List<ProcessTypeRecordModel>();

                // Each displayed step is crossed with every template key. A null ShowProcessModels
                // throws and is logged, and no records are stored.
                foreach (var process in CurrentWorkOrder.ShowProcessModels)
                {
                    foreach (var key in ProcessTypeRecordAttributeTemp.Keys)
                    {
                        var processTypeRecordModel = new ProcessTypeRecordModel();
                        processTypeRecordModel.WorkOrderNo = CurrentWorkOrder.WorkOrderNo;
                        processTypeRecordModel.Batch = CurrentWorkOrder.CurrentBatch;
                        processTypeRecordModel.ProcessType = process.Type;
                        processTypeRecordModel.ProcessSN = process.SN;
                        processTypeRecordModel.AttributeGroup = ProcessTypeRecordAttributeTemp[key].AttributeGroup;
                        processTypeRecordModel.AttributeID = ProcessTypeRecordAttributeTemp[key].AttributeID;
                        processTypeRecordModel.AttributeName = ProcessTypeRecordAttributeTemp[key].AttributeName;

                        // AttributeID selects the timestamp: Start and Setting use the step's
                        // start time, while End, Complete and Actual use its end time. Any other
                        // ID leaves AttributeTime at its default.
                        if (ProcessTypeRecordAttributeTemp[key].AttributeID == "Start" || ProcessTypeRecordAttributeTemp[key].AttributeID == "Setting")
                        {
                            processTypeRecordModel.AttributeTime = process.StartTime;
                        }
                        else if (ProcessTypeRecordAttributeTemp[key].AttributeID == "End" || ProcessTypeRecordAttributeTemp[key].AttributeID == "Complete" || ProcessTypeRecordAttributeTemp[key].AttributeID == "Actual")
                        {
                            processTypeRecordModel.AttributeTime = process.EndTime;
                        }

                        // The key selects which step value is recorded as text. A record is added
                        // only in a matching case, so template keys without a case produce
                        // nothing.
                        switch (key)
                        {
                            case "ProcessTime_S":
                                processTypeRecordModel.AttributeValue = process.StartTime.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "ProcessTime_E":
                                processTypeRecordModel.AttributeValue = process.EndTime.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "ProcessTime_C":
                                // The completion time is recorded only for steps of Type 1, 2 or
                                // 3. For any other type, this key adds no record.
                                if (process.Type == 1 || process.Type == 2 || process.Type == 3)
                                {
                                    processTypeRecordModel.AttributeValue = process.EndTime.ToString();
                                    insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                }
                                break;
                            case "Time_S":
                                processTypeRecordModel.AttributeValue = process.MixingTime.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "Time_E":
                                processTypeRecordModel.AttributeValue = process.ActualMixingTime.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "Speed_S":
                                processTypeRecordModel.AttributeValue = process.HighLowSpeed.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "Speed_E":
                                processTypeRecordModel.AttributeValue = process.ActualHighLowSpeed.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "Temperature_S":
                                processTypeRecordModel.AttributeValue = process.Temperature.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "Temperature_E":
                                processTypeRecordModel.AttributeValue = process.ActualTemperature.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "Condition":
                                processTypeRecordModel.AttributeValue = process.Condition.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;
                            case "Current":
                                processTypeRecordModel.AttributeValue = process.ActualCurrent.ToString();
                                insertProcessTypeRecordModels.Add(processTypeRecordModel);
                                break;

                            default: break;
                        }
                    }
                }

                // An empty list skips the database call, for example when no steps are displayed
                // or the template is still empty.
                if (insertProcessTypeRecordModels.Count > 0)
                {
                    AddProcessTypeRecord(insertProcessTypeRecordModels);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
            }
        }

        /// <summary>
        /// 初始化工艺操作日志操作配置属性
        /// </summary>
        public override void InitProcessAttributeTemp()
        {
            // Fills the template table that OnMixerProcessParameter iterates. Each of the eleven
            // keys added here has a case there, so a displayed step yields eleven records, or ten
            // when its Type is not 1, 2 or 3.
            try
            {
                //工艺时间属性
                ProcessTypeRecordAttributeTemp.Add("ProcessTime_S", new ProcessTypeRecordModel() { AttributeGroup = "ProcessTime", AttributeName = "工艺开始时间", AttributeID = "Start" });
                ProcessTypeRecordAttributeTemp.Add("ProcessTime_E", new ProcessTypeRecordModel() { AttributeGroup = "ProcessTime", AttributeName = "工艺结束时间", AttributeID = "End" });
                ProcessTypeRecordAttributeTemp.Add("ProcessTime_C", new ProcessTypeRecordModel() { AttributeGroup = "ProcessTime", AttributeName = "工艺完成时间", AttributeID = "Complete" });
                //时间
                ProcessTypeRecordAttributeTemp.Add("Time_S", new ProcessTypeRecordModel() { AttributeGroup = "Time", AttributeName = "时间", AttributeID = "Setting" });
                // Setting and Actual entries of a group share AttributeGroup and AttributeName. In
                // stored records, only AttributeID tells the set value from the measured one.
                ProcessTypeRecordAttributeTemp.Add("Time_E", new ProcessTypeRecordModel() { AttributeGroup = "Time", AttributeName = "时间", AttributeID = "Actual" });
                //转速
                ProcessTypeRecordAttributeTemp.Add("Speed_S", new ProcessTypeRecordModel() { AttributeGroup = "Speed", AttributeName = "转速", AttributeID = "Setting" });
                ProcessTypeRecordAttributeTemp.Add("Speed_E", new ProcessTypeRecordModel() { AttributeGroup = "Speed", AttributeName = "转速", AttributeID = "Actual" });
                //温度
                ProcessTypeRecordAttributeTemp.Add("Temperature_S", new ProcessTypeRecordModel() { AttributeGroup = "Temperature", AttributeName = "温度", AttributeID = "Setting" });
                // Set temperature is taken from the step's Temperature and actual temperature from
                // its ActualTemperature when the records are built.
                ProcessTypeRecordAttributeTemp.Add("Temperature_E", new ProcessTypeRecordModel() { AttributeGroup = "Temperature", AttributeName = "温度", AttributeID = "Actual" });
                //条件
                ProcessTypeRecordAttributeTemp.Add("Condition", new ProcessTypeRecordModel() { AttributeGroup = "Condition", AttributeName = "完成条件", AttributeID = "Setting" });
                //电流
                ProcessTypeRecordAttributeTemp.Add("Current", new ProcessTypeRecordModel() { AttributeGroup = "Current", AttributeName = "电流", AttributeID = "Actual" });
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
            }
        }
        /// <summary>
        /// 添加工艺过程数据
        /// </summary>
        protected override void AddProcessDataCollection()
        {
            try
            {

                // Samples are stored only while a work order number is set and the batch counter
                // is above zero. Otherwise the call does nothing.
                List<ProcessDataCollectionModel> data = new List<ProcessDataCollectionModel>();
                //添加工艺过程数据

                if (CurrentWorkOrder.WorkOrderNo != "" && CurrentWorkOrder.CurrentBatch > 0)
                {
                    // The timestamp defaults to DateTime.Now in the current culture's general
                    // format. If AppConfigList has a DBDateTimeFormat entry, its value is used as
                    // the format string instead.
                    string dateFormat = DateTime.Now.ToString();
                    // FirstOrDefault returns null when no such entry exists, which keeps the
                    // default timestamp text.
                    var dateFormteModel = MachineAttribute.AppConfigList.Where(s => s.ConfigItem.Equals("DBDateTimeFormat")).FirstOrDefault();
                    if (dateFormteModel != null)
                    {
                        dateFormat = DateTime.Now.ToString(dateFormteModel.ConfigValue);
                    }

                    data.Clear();
                    //温度
                    data.Add(new ProcessDataCollectionModel() { WorkOrderNo = CurrentWorkOrder.WorkOrderNo, Batch = CurrentWorkOrder.CurrentBatch, LineID = 1, MachineID = MachineAttribute.MachineID, MachineType = 1, ProcessType = MixerRealTimeProcess.Type, AttributeID = "Temperature", AttributeName = "温度", AttributeValue = MixerRealTimeProcess.ActualTemperature.ToString(), StrCreateTime = dateFormat });
                    //电流
                    data.Add(new ProcessDataCollectionModel() { WorkOrderNo = CurrentWorkOrder.WorkOrderNo, Batch = CurrentWorkOrder.CurrentBatch, LineID = 1, MachineID = MachineAttribute.MachineID, MachineType = 1, ProcessType = MixerRealTimeProcess.Type, AttributeID = "Current", AttributeName = "电流", AttributeValue = MixerRealTimeProcess.ActualCurrent.ToString(), StrCreateTime = dateFormat });

                    // Two rows are written per call, temperature and current. Both come from the
                    // live MixerRealTimeProcess snapshot, carry its current Type as ProcessType
                    // and share one timestamp. LineID and MachineType are always 1 here.
                    dboWorkOrderProcess.AddProcessDataCollection(data);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ModuleFile);
            }
        }

    }
}

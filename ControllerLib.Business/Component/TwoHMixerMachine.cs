/*
 * Drives two mixer units on top of the inherited PCMachine work-order, discharge and alarm flow,
 * each mixer bound to its own OPC server taken from the shared server list. The constructor builds
 * both mixers and subscribes this class to their receive-data, host-call and alarm events. When
 * configured, it also creates an MQTT client, and it always starts a background task that creates
 * process databases. Mixer 1 pairs with the first entry of MachineAttribute.Lines (line "A" in
 * MixerStart), mixer 2 with the second (line "B"); most overrides branch on that pairing and
 * otherwise defer to the base class. Nearly every method catches and logs its exceptions, so a
 * failure returns a default rather than propagating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Common;
using Common.CMD;
using ControllerDAL.MixerDAL;
using ControllerDAL.SystemDAL;
using ControllerDAL.WorkOrderDAL;
using ControllerLib.Business.CustomEventArgs;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using ControllerModel.SysModel;
using ICMQTT;
using MonitorJsonFormat;
using Newtonsoft.Json;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using RedisService.DeviceItem;

namespace ControllerLib.Business.Component
{
    public class TwoHMixerMachine : PCMachine
    {
        /// <summary>
        /// 高混机
        /// </summary>
        Server MixerMachineOpcServer1;
        /// <summary>
        /// Config for mixer 1, created from its own server only when that server's CommType is 0 or
        /// at least 10; otherwise it stays null and mixer 1 uses the inherited OpcuaConfig.
        /// </summary>
        public IOpcuaConfig MixerOpcuaConfig1;

        /// <summary>
        /// 高混机
        /// </summary>
        Server MixerMachineOpcServer2;
        /// <summary>
        /// Config for mixer 2, set under the same CommType rule as MixerOpcuaConfig1.
        /// </summary>
        public IOpcuaConfig MixerOpcuaConfig2;

        /// <summary>
        /// Becomes true once CreateProcessDataBase reports a January-dated database as created, so
        /// that branch is not attempted again by this instance; a false result leaves it clear for
        /// a retry.
        /// </summary>
        private bool isAdd01 = false;
        /// <summary>
        /// Same as isAdd01, but for the July-dated database.
        /// </summary>
        private bool isAdd07 = false;
        /// <summary>
        /// Name of the database most recently passed to dboCommon.CreateProcessDataBase; both date
        /// branches overwrite it.
        /// </summary>
        private string dbName = string.Empty;

        /// <summary>
        /// The base constructor runs before this body, so the inherited MachineAttribute,
        /// OpcuaConfig, MQTTSetting and dboCommon members used below are already set up by then.
        /// </summary>
        public TwoHMixerMachine(Dictionary<string, string> systemConfig, List<Server> OpcServers, List<DeviceService> RedisServices,Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic) : base(systemConfig, OpcServers, RedisServices, AlarmLanguage, LanguageDic)
        {
            try
            {
                #region 高混机1

                // FirstOrDefault yields null when no server has the machine's CommType and Num 21;
                // the member access on the next line then throws into the outer catch, which skips
                // mixer 2, MQTT setup and database creation.
                MixerMachineOpcServer1 = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 21).FirstOrDefault();
                // CommType 0 or any value from 10 up gets a dedicated ZJConfig; values 1 to 9 fall
                // to the else branch.
                if (MixerMachineOpcServer1.CommType == 0 || MixerMachineOpcServer1.CommType >= 10)
                {
                    MixerOpcuaConfig1 = new ZJConfig(MixerMachineOpcServer1);
                    MixerMachine1 = new HMixerEx(systemConfig, MixerOpcuaConfig1, MixerMachineOpcServer1, LanguageDic);
                }
                else
                {
                    //预留协议，暂时用工控的
                    MixerMachine1 = new HMixerEx(systemConfig, OpcuaConfig, MixerMachineOpcServer1, LanguageDic);
                }
                // Handlers are attached after construction, so any event the mixer raises inside
                // its own constructor would not reach this class.
                MixerMachine1.OnReceiveData += MixerMachine1_OnReceiveData;
                MixerMachine1.OnHostCALL += MixerMachine1_OnHostCALL;
                MixerMachine1.OnAlarm += MixerMachine1_OnAlarm;
                #endregion

                #region 高混机2
                // Mixer 2 is chosen by Num 22 under the same CommType filter, with the same null
                // behaviour as mixer 1.
                MixerMachineOpcServer2 = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 22).FirstOrDefault();
                if (MixerMachineOpcServer2.CommType == 0 || MixerMachineOpcServer2.CommType >= 10)
                {
                    MixerOpcuaConfig2 = new ZJConfig(MixerMachineOpcServer2);
                    MixerMachine2 = new HMixerEx(systemConfig, MixerOpcuaConfig2, MixerMachineOpcServer2, LanguageDic);
                }
                else
                {
                    //预留协议，暂时用工控的
                    MixerMachine2 = new HMixerEx(systemConfig, OpcuaConfig, MixerMachineOpcServer2, LanguageDic);
                }
                MixerMachine2.OnReceiveData += MixerMachine2_OnReceiveData;
                MixerMachine2.OnHostCALL += MixerMachine2_OnHostCALL;
                MixerMachine2.OnAlarm += MixerMachine2_OnAlarm;
                #endregion

                // The MQTT client gets a fresh random client id on every construction; its connect
                // and disconnect events only write log lines.
                if (MachineAttribute.SendMQTT)
                {
                    icmqttRealTime = new ICClient(new ClientOptions()
                    {
                        clientId = Guid.NewGuid().ToString(),
                        IP = MQTTSetting.IP,
                        port = MQTTSetting.port,
                        pwd = MQTTSetting.pwd,
                        uid = MQTTSetting.uid,
                    });
                    icmqttRealTime.Disconnected += icmqttSystem_Disconnected;
                    icmqttRealTime.Connected += icmqttSystem_Connected;
                    // SendThreads returns at once when icmqttRealTime is null, so it has to run
                    // after the client is assigned.
                    SendThreads();
                }

                // Database creation is queued on the thread pool and not awaited, so the
                // constructor returns before the databases exist.
                CreateProcessDataBase();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }


        public override void MixerStart(int MixingNo)
        {
            try
            {
                // MixingNo 1 selects line "A" and any other value selects "B"; only the first work
                // order on that line is considered.
                WorkOrderModel iWorkOrder = listWorkOrders
                    .Where(wps => wps.LineNo == (MixingNo == 1 ? "A" : "B"))
                    .FirstOrDefault();
                // The mixer starts only for an order that is InProduction, receiving its order
                // number and CurrentBatch; otherwise the method just logs.
                if (iWorkOrder != null && iWorkOrder.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("主磅工单号" + iWorkOrder.WorkOrderNo);
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Mixer");

                    // The null-conditional call means a mixer that was never built is skipped
                    // silently.
                    if (MixingNo == 1 ) MixerMachine1?.MixerStart(iWorkOrder.WorkOrderNo,iWorkOrder.CurrentBatch);
                    else MixerMachine2?.MixerStart(iWorkOrder.WorkOrderNo, iWorkOrder.CurrentBatch);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("没有正在生产的工单");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO,"Mixer");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        public override void MixerReset(int MixingNo)
        {
            try
            {
                // Clears the RemoteCall flag on every section discharge of every in-production
                // order on the chosen line, using the same 1→"A", other→"B" mapping as MixerStart.
                if (listWorkOrders != null && listWorkOrders.Count > 0)
                {
                    foreach (var iWorkOrder in listWorkOrders.Where(wps => wps.LineNo == (MixingNo == 1 ? "A" : "B")))
                    {
                        if (iWorkOrder != null && iWorkOrder.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)
                        {
                            if (iWorkOrder.SectionDischarges != null)
                            {
                                iWorkOrder.SectionDischarges.ForEach(rc => rc.RemoteCall = false);
                            }
                        }
                    }
                }

                // After the flags are cleared, the selected mixer is disposed and then restarted,
                // in that order.
                if (MixingNo == 1)
                {
                    MixerMachine1?.Dispose();
                    MixerMachine1?.Restart();
                }
                else
                {
                    MixerMachine2?.Dispose();
                    MixerMachine2?.Restart();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }


        public override void ChangeLanguage()
        {
            try
            {
                // The base language switch runs first, then each mixer's, skipping any mixer that
                // is null.
                base.ChangeLanguage();

                MixerMachine1?.ChangeLanguage();

                MixerMachine2?.ChangeLanguage();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }


        protected override void OnWorkOrderBatchChange(string WorkOrderNo, int Batch, bool IsHost = true)
        {
            try
            {
                // A call is forwarded to the base unless the order sits on a mixer's line, that
                // mixer's MixerControlMode is true and IsHost is true. For example, an order on
                // Lines[0] with mixer 1 in that mode is dropped when IsHost is true and forwarded
                // when IsHost is false.
                WorkOrderModel iWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderNo == WorkOrderNo).FirstOrDefault();
                if (iWorkOrder != null)
                {
                    // An unknown order number, or an order on neither configured line, always goes
                    // to the base.
                    if (MachineAttribute.Lines.Count() > 0 && iWorkOrder.LineNo == MachineAttribute.Lines[0])
                    {
                        if (MixerMachine1.MixerValveState.MixerControlMode)
                        {
                            if (IsHost == false) base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                        }
                        else base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                    }
                    else if (MachineAttribute.Lines.Count() > 1 && iWorkOrder.LineNo == MachineAttribute.Lines[1])
                    {
                        if (MixerMachine2.MixerValveState.MixerControlMode)
                        {
                            if (IsHost == false) base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                        }
                        else base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                    }
                    else base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                }
                else base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 事件 - 更新当前工单胶料进度
        /// </summary>
        public override int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch = 0)
        {
            try         //强制重置后 WorkOrder 实体消失 
            {
                int CurrentBatch = 0;
                // Takes the first in-production order regardless of its line; with none, or when
                // an exception is caught, the method returns 0.
                WorkOrderModel iWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (iWorkOrder != null)
                {
                    // The base update runs before the line checks, so it has already taken effect
                    // even if indexing Lines below throws.
                    CurrentBatch = base.UpdateWorkOrderBatch(WorkOrderEnd, EndBatch);

                    // Lines[0] is read without a count check; an empty Lines throws here and the
                    // catch returns 0. The result is copied into a mixer only when that mixer's
                    // current order number matches.
                    if (iWorkOrder.LineNo == MachineAttribute.Lines[0])
                    {
                        if (iWorkOrder.WorkOrderNo == MixerMachine1.CurrentWorkOrder.WorkOrderNo) MixerMachine1.CurrentWorkOrder.Batch = CurrentBatch;//混合机更新批次
                    }
                    else if (iWorkOrder.LineNo == MachineAttribute.Lines[1])
                    {
                        if (iWorkOrder.WorkOrderNo == MixerMachine2.CurrentWorkOrder.WorkOrderNo) MixerMachine2.CurrentWorkOrder.Batch = CurrentBatch;//混合机更新批次
                    }

                    return CurrentBatch;
                }
                return 0;

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                return 0;
            }
        }


        protected override void OnMixerCallHost(string LineNo)
        {
            // Pure pass-through to the base; mixer-specific gating happens in the OnHostCALL
            // handlers before this is reached.
            base.OnMixerCallHost(LineNo);
        }

        protected override void ProcessHostDischarge(string LineNo)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("高混机工艺排料判断 ProcessHostDischarge");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");

                // A LineNo matching neither configured line produces only the entry log above and
                // no discharge.
                if (MachineAttribute.Lines.Count() > 0 && MachineAttribute.Lines[0] == LineNo)
                {
                    // Discharge is considered only while mixer 1's MixerControlMode is true and
                    // the system is in Remote mode.
                    if (MixerMachine1.MixerValveState.MixerControlMode && SystemState.Remote)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("高混机1工控执行自动排料判断，主磅远端");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");

                        // ButtonDischargeJudge decides whether any section can discharge;
                        // DischargeRun takes no line argument, so the line choice rests entirely
                        // on this judgement.
                        bool judge = ButtonDischargeJudge(MachineAttribute.Lines[0], true, false);
                        if (judge)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("主磅备妥,高混机1已提前叫料，执行排料");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");

                            DischargeRun();
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("高混机1已提前叫料，没有段可以排料");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("高混机1工控本地端无法进行排料判断");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");
                    }
                }
                else if (MachineAttribute.Lines.Count() > 1 && MachineAttribute.Lines[1] == LineNo)
                {
                    // Same gating and judgement as mixer 1, applied to Lines[1] and mixer 2's
                    // state.
                    if (MixerMachine2.MixerValveState.MixerControlMode && SystemState.Remote)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("高混机2工控执行自动排料判断，主磅远端");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");

                        bool judge = ButtonDischargeJudge(MachineAttribute.Lines[1], true, false);
                        if (judge)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("主磅备妥,高混机2已提前叫料，执行排料");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");

                            DischargeRun();
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("高混机2已提前叫料，没有段可以排料");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("高混机2工控本地端无法进行排料判断");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }


        protected override bool HostReadyDischargeJudge(bool SectionDischargeRemoteCall,bool RemoteCall)
        {
            try
            {
                // Returns true when the system is local or either call flag is set. For example,
                // remote mode with both flags false gives false.
                if (SystemState.Loacl || SectionDischargeRemoteCall || RemoteCall) return true;
                else return false;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                return false;
            }
        }



        /// <summary>
        /// Mixer1 混合机接收Host数据（一次投料完成）
        /// </summary>
        void MixerMachine1_OnReceiveData(MixerAttribute MixerProperty)
        {
            try
            {
                //发送下一次投料请求
                short flag = (short)FlagMixerEnum.AddWeightReceiveDone;

                // Advances mixer 1's batch counter after a feed. With Batch 5 and CurrentBatch 4,
                // the counter becomes 5 and AddWeightReceiveDone is sent; on the next feed 5 >= 5,
                // so the order is disposed and AutoManReset is sent instead.
                if (MixerMachine1.CurrentWorkOrder.CurrentBatch >= MixerMachine1.CurrentWorkOrder.Batch)
                {
                    //当前工单最后一次配方
                    MixerMachine1.CurrentWorkOrder.Dispose();

                    flag = (short)FlagMixerEnum.AutoManReset;
                }
                else
                {
                    //非当前工单最后一次配方
                    MixerMachine1.CurrentWorkOrder.CurrentBatch++;
                    // Refreshes the mixer's batch progress after the increment, so it reflects the
                    // new CurrentBatch.
                    MixerMachine1.RefreshCurrentBatchProcess(false);
                }

                MixerMachine1.NextFlagWrite(flag);//----发送投料完成+最后一次判断，清理原材料报警
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 事件 - Host主磅计量完成,高混PLC同步叫料信号1（包括本地fuzhu）
        /// </summary>
        void MixerMachine1_OnHostCALL(MixerAttribute MixerProperty)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("主磅叫料信号 1 OnHostCALL");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");

                // Only when MixerControlMode is true is the call passed on to OnMixerCallHost with
                // the first configured line; otherwise it is just logged.
                if (MixerMachine1.MixerValveState.MixerControlMode)//自动
                {
                    OnMixerCallHost(MachineAttribute.Lines[0]);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("高混机1工控本地端无法进行主磅叫料信号");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 报警
        /// </summary>
        void MixerMachine1_OnAlarm(List<Item> AlarmItems)
        {
            try
            {
                // Holding the shared LockRefresh lock serialises this update with any other code
                // that locks the same object.
                lock (AlarmMsg.AlarmLists.LockRefresh)
                {
                    foreach (Item item in AlarmItems)
                    {
                        SysAlarmModel iAlarm = new SysAlarmModel();
                        iAlarm.AlarmGroup = item.Name;
                        iAlarm.AlarmCode = item.LanguageCode;
                        iAlarm.MachineID = MachineAttribute.MachineID;
                        // Only items whose Value is true become machine alarms; a Value that is
                        // not a boxed bool throws and aborts the rest of the batch.
                        if ((bool)item.Value)
                        {
                            AddMachineAlarm(iAlarm);
                        }
                    }
                    // The whole list, including cleared items, is passed on under id 21, the same
                    // number used to select mixer 1's server.
                    if (AlarmItems.Count > 0) AlarmMsg.AlarmChange(21,AlarmItems);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Same batch-advance logic as mixer 1's handler, applied to mixer 2's current order.
        /// </summary>
        void MixerMachine2_OnReceiveData(MixerAttribute MixerProperty)
        {
            try
            {
                //发送下一次投料请求
                short flag = (short)FlagMixerEnum.AddWeightReceiveDone;

                if (MixerMachine2.CurrentWorkOrder.CurrentBatch >= MixerMachine2.CurrentWorkOrder.Batch)
                {
                    MixerMachine2.CurrentWorkOrder.Dispose();

                    flag = (short)FlagMixerEnum.AutoManReset;
                }
                else
                {
                    MixerMachine2.CurrentWorkOrder.CurrentBatch++;
                    MixerMachine2.RefreshCurrentBatchProcess(false);
                }

                MixerMachine2.NextFlagWrite(flag);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Mirrors mixer 1's host-call handler, forwarding Lines[1] only when mixer 2's
        /// MixerControlMode is true.
        /// </summary>
        void MixerMachine2_OnHostCALL(MixerAttribute MixerProperty)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("主磅叫料信号 2 OnHostCALL");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");

                if (MixerMachine2.MixerValveState.MixerControlMode)//自动
                {
                    OnMixerCallHost(MachineAttribute.Lines[1]);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("高混机2工控本地端无法进行主磅叫料信号");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.LOG_PROCESS_INFO, "Process");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Mirrors mixer 1's alarm handler, reporting the list under id 22.
        /// </summary>
        void MixerMachine2_OnAlarm(List<Item> AlarmItems)
        {
            try
            {
                lock (AlarmMsg.AlarmLists.LockRefresh)
                {
                    foreach (Item item in AlarmItems)
                    {
                        SysAlarmModel iAlarm = new SysAlarmModel();
                        iAlarm.AlarmGroup = item.Name;
                        iAlarm.AlarmCode = item.LanguageCode;
                        iAlarm.MachineID = MachineAttribute.MachineID;
                        if ((bool)item.Value)
                        {
                            AddMachineAlarm(iAlarm);
                        }
                    }
                    if (AlarmItems.Count > 0) AlarmMsg.AlarmChange(22, AlarmItems);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        public void CreateProcessDataBase()
        {
            try
            {
                // Creates databases named "AMMWS" plus a year plus "0101" or "0701". On 15 March
                // of year Y only AMMWSY0101 is tried. On 15 June both AMMWSY0101 and AMMWSY0701
                // are tried. On 10 December AMMWS(Y+1)0101 and AMMWSY0701 are tried.
                Task.Run(() =>
                {
                    try
                    {
                        // DateTime.Now is local time, so the month boundaries follow the host's
                        // clock.
                        var nowTimes = DateTime.Now;

                        //上半年
                        if (nowTimes > new DateTime(nowTimes.Year, 12, 1))
                        {
                            // A successful creation sets the flag; a false return leaves it clear,
                            // so a later call would try the same name again.
                            if (isAdd01 == false)
                            {
                                dbName = "AMMWS" + (nowTimes.Year + 1) + "0101";
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        else if (nowTimes < new DateTime(nowTimes.Year, 7, 1))
                        {
                            if (isAdd01 == false)
                            {
                                dbName = "AMMWS" + nowTimes.Year + "0101";
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        //下半年
                        if(nowTimes > new DateTime(nowTimes.Year,6,1) && nowTimes <= new DateTime(nowTimes.Year + 1, 1, 1))
                        {
                            if (isAdd07 == false)
                            {
                                dbName = "AMMWS" + (nowTimes.Year) + "0701";
                                isAdd07 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures inside the task are logged with the database-build log type,
                        // since the outer catch cannot see exceptions thrown on the pool thread.
                        Log.GetIns().WriteErrorLog(ex,LogType.LOG_DATABASE_BUILD_INFO);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        #region 定时发送

        void SendThreads()
        {
            try
            {
                // Without an MQTT client no task is started.
                if (icmqttRealTime == null) return;
                // The task loops forever, sleeping one second per pass; it is started but not
                // stored or awaited, so nothing can stop it.
                Task t2 = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex);
                    }
                });
                t2.Start();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        private void icmqttSystem_Connected()
        {
            try
            {
                // Only writes a log line; the handler does not resend anything or change any
                // state.
                Common.Log.GetIns().WriteReadmeLog(new List<string>() { "MQTT连接成功" });
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        private void icmqttSystem_Disconnected()
        {
            try
            {
                // Only logs the disconnect; no reconnect is attempted from here.
                Common.Log.GetIns().WriteReadmeLog(new List<string>() { "MQTT连接失败" });
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        #endregion
    }
}

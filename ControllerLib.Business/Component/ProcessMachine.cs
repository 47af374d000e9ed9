/*
 * Couples a mixer controller to the base rubber-machine workflow, so that mixer signals drive
 * batch feedback, material calls, discharge checks, alarms and batch syncing. The constructor
 * picks the mixer's OPC server, builds the mixer object and subscribes its handlers to the mixer's
 * events. When MQTT is enabled it also starts a background loop that publishes production, process
 * and valve data every second. The overrides mostly gate the base behaviour: the mixer's
 * control-mode flag and the remote/local system state decide whether a step runs here or is left
 * to the mixer. A background task creates the yearly process databases, and two flags record which
 * ones were created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using MonitorJsonFormat;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Opc.Ua.Reference.Client.Device;
using ICMQTT;
using MachineAttribute = NetModule.Operation.MachineAttribute;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 工艺机台
    /// </summary>
    public class ProcessMachine : RubberMachine
    {
        /// <summary>
        /// OPC server entry for the mixer, taken from the shared server list with Num 10 or, when
        /// the high mixer control is used, Num 20; the same number tags alarms in
        /// MixerMachine_OnAlarm.
        /// </summary>
        private Server MixerMachineOpcServer;
        /// <summary>
        /// 定义连接PLC侧配置
        /// </summary>
        public Opc.Ua.Reference.Client.IOpcuaConfig MixerOpcuaConfig;
        /// <summary>
        /// Set to the result of creating the database whose name ends 0101, so a later call to
        /// CreateProcessDataBase skips it once creation has succeeded; isAdd07 does the same for
        /// the name ending 0701.
        /// </summary>
        bool isAdd01 = false;
        bool isAdd07 = false;
        string dbName = string.Empty;
        /// <summary>
        /// Any exception in the setup below is logged and not rethrown, so the object can still be
        /// built with MixerMachine, its event handlers or the MQTT client left unset.
        /// </summary>
        public ProcessMachine(Dictionary<string, string> systemConfig, List<Server> OpcServers, List<RedisService.DeviceItem.DeviceService> RedisServices,
           Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic)
            : base(systemConfig, OpcServers, RedisServices, AlarmLanguage, LanguageDic)
        {
            try
            {
                // FirstOrDefault returns null when no server matches; the CommType read a few
                // lines down would then throw into the catch below.
                MixerMachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 10).FirstOrDefault();    //取得第一台密炼机的设备
                // With the high mixer control the second search replaces the first result, so only
                // one mixer server is ever kept.
                if (MachineAttribute.UseHighMixerControl)
                    MixerMachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 20).FirstOrDefault();     //取得第二台密炼机的设备
                // CommType 0 or 10 and above gets a dedicated configuration built from the mixer's
                // own server; other types reuse the inherited OpcuaConfig.
                if (MixerMachineOpcServer.CommType == 0 || MixerMachineOpcServer.CommType >= 10)
                {
                    MixerOpcuaConfig = new Opc.Ua.Reference.Client.ZJConfig(MixerMachineOpcServer);
                    if (MachineAttribute.UseHighMixerControl)
                        MixerMachine = new HMixerEx(systemConfig, MixerOpcuaConfig, MixerMachineOpcServer, LanguageDic);      //密炼机返回信息
                    else
                        MixerMachine = new MixerEx(systemConfig, MixerOpcuaConfig, MixerMachineOpcServer, LanguageDic);
                }
                else
                {
                    if (MachineAttribute.UseHighMixerControl)
                        MixerMachine = new HMixerEx(systemConfig, OpcuaConfig, MixerMachineOpcServer, LanguageDic);      //密炼机返回信息
                    else
                        MixerMachine = new MixerEx(systemConfig, OpcuaConfig, MixerMachineOpcServer, LanguageDic);
                }


                // The handlers are attached only after MixerMachine exists, and the mixer raises
                // them to report batch completion, host and rubber calls, alarms and the end of
                // the rubber process.
                MixerMachine.OnReceiveData += new MixerEx.ScaleActionEventArgs(this.MixerMachine_OnReceiveData);
                MixerMachine.OnHostCALL += new MixerEx.ScaleActionEventArgs(this.MixerMachine_OnHostCALL);
                MixerMachine.OnRubberCALL += new MixerEx.ScaleActionEventArgs(this.MixerMachine_OnRubberCALL);
                MixerMachine.OnAlarm += new MixerEx.MixerAlarmEventArgs(this.MixerMachine_OnAlarm);
                MixerMachine.OnRubberProcessEnd += MixerMachine_OnRubberProcessEnd;

                if (MachineAttribute.SendMQTT)
                {
                    // Each start uses a new GUID as the client id, so two instances never share an
                    // MQTT client id.
                    icmqttRealTime = new ICClient(new ClientOptions()
                    {
                        clientId = Guid.NewGuid().ToString(),
                        IP = MQTTSetting.IP,
                        port = MQTTSetting.port,
                        pwd = MQTTSetting.pwd,
                        uid = MQTTSetting.uid
                    });
                    // The Connected event is declared with the same parameterless delegate type as
                    // Disconnected, so both handlers below take no arguments.
                    icmqttRealTime.Disconnected += new ICClient.DisconnectedEventHandler(icmqttSystem_Disconnected);
                    icmqttRealTime.Connected += new ICClient.DisconnectedEventHandler(icmqttSystem_Connected);
                    // The publish loop starts only after both handlers are attached; SendThreads
                    // returns early if the client is null.
                    SendThreads();
                }
                // Runs last and returns at once, because the database work goes to a background
                // task.
                CreateProcessDataBase();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }

        #region HMi以及操作页面事件
        /// <summary>
        /// 密炼机返回的信息
        /// </summary>
        /// <param name="MixerProperty"></param>
        private void MixerMachine_OnReceiveData(MixerAttribute MixerProperty)
        {
            // Runs on each batch completion the mixer reports and answers the PLC through
            // NextFlagWrite: 1 means start the next batch, 3 means the whole work order is done.
            try
            {
                //密炼机返回执行成功信息
                Int16 FlagWrite = 1;
                //判断是否还有未完成的批次真空胶片练胶
                if (MixerMachine.CurrentWorkOrder.CurrentBatch >= MixerMachine.CurrentWorkOrder.Batch)
                {
                    // Example: with Batch 5 and CurrentBatch 5 the order is disposed and 3 is
                    // sent; with CurrentBatch 3 it becomes 4, the section data is refreshed and 1
                    // is sent.
                    MixerMachine.CurrentWorkOrder.Dispose();

                    //密炼机返回整个工单完成
                    FlagWrite = 3;
                }
                else
                {
                    //执行下一个批次
                    MixerMachine.CurrentWorkOrder.CurrentBatch++;

                    // The false argument is passed through unchanged to the mixer's refresh of the
                    // next batch's section data.
                    MixerMachine.RefreshCurrentBatchProcess(false);     //更新单段信息
                }

                //反馈给plc
                MixerMachine.NextFlagWrite(FlagWrite);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 密炼机请求胶料配料
        /// </summary>
        /// <param name="MixerProperty"></param>
        private void MixerMachine_OnRubberCALL(MixerAttribute MixerProperty)
        {
            // The rubber call from the mixer is acted on only while MixerControlMode is true;
            // otherwise it is just logged as refused.
            try
            {
                arrLog = new ArrayList()
                {
                    "胶料叫料信号 OnRubberCALL"
                };
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");

                // The same MixerControlMode check guards the host call, the discharge checks and
                // the process-end handler, so all of them are inactive while it is false.
                if (MixerMachine.MixerValveState.MixerControlMode == true)
                {
                    OnMixerCallRubber();
                }
                else
                {
                    arrLog = new ArrayList()
                    {
                        "工控本地端无法进行胶料叫料信号"
                    };
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 胶料请料
        /// </summary>
        protected override void OnMixerCallRubber()
        {
            // Picks one material-supply path in fixed order: scan-only rubber first, then the
            // manual scale, and the base scale path only when neither flag is set.
            if (MachineAttribute.RubberOnlyScan)
            {
                OnMixerCallRubberScan();
            }
            else if(MachineAttribute.ManualScaleUse)
            {
                OnMixerCallManualScale();
            }
            else
            {
                base.OnMixerCallRubber();
            }
        }
        /// <summary>
        /// 进行胶料排料判断
        /// </summary>
        protected override void ProcessRubberDischarge()
        {
            // Unlike the scan and manual-scale variants below, there is no local branch: with
            // remote control off, or the mixer not in control mode, nothing is discharged here.
            try
            {
                //判断当前密炼机状态股东， 如果是手动 则密炼机自己判断 否则本地在判断
                if (MixerMachine.MixerValveState.MixerControlMode == true && SystemState.Remote == true)
                {
                    // A null RubberScale or a RemoteCall that is not set leaves the discharge for
                    // a later check; MixerReset clears this flag.
                    if (RubberScale != null && RubberScale.ScaleProperty.RemoteCall == true)
                    {
                        base.ProcessRubberDischarge();
                    }
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 密炼机请求主磅配料
        /// </summary>
        /// <param name="MixerProperty"></param>
        private void MixerMachine_OnHostCALL(MixerAttribute MixerProperty)
        {
            // The host call always uses the first configured line, whatever line the mixer belongs
            // to.
            try
            {
                arrLog = new ArrayList()
                {
                    "主磅叫料信号 OnHostCALL"
                };
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");

                if (MixerMachine.MixerValveState.MixerControlMode == true)
                {
                    // Lines[0] throws when the line list is empty, and the catch below logs it.
                    OnMixerCallHost(MachineAttribute.Lines[0]);
                }
                else
                {
                    arrLog = new ArrayList()
                    {
                        "工控本地端无法进行主磅叫料信号"
                    };
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 进行排料判断
        /// </summary>
        /// <param name="LineNo"></param>
        protected override void ProcessHostDischarge(string LineNo)
        {
            // Discharge here always checks Lines[0]; the LineNo argument does not choose the line.
            try
            {
                arrLog = new ArrayList()
                {
                    "工艺排料判断 ProcessHostDischarge"
                };
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");
                //判断当前密炼机状态股东， 如果是手动 则密炼机自己判断 否则本地在判断
                if (MixerMachine.MixerValveState.MixerControlMode == true && SystemState.Remote == true)
                {
                    arrLog = new ArrayList()
                    {
                        "密炼机工控执行自动排料判断，主磅远端"
                    };
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");
                    // The second argument is passed as true to the base ButtonDischargeJudge; a
                    // true result means a section is ready for the early call the mixer has
                    // already made.
                    bool Result = ButtonDischargeJudge(MachineAttribute.Lines[0], true);
                    if (Result == true)
                    {
                        arrLog = new ArrayList()
                        {
                            "主磅备妥,密炼机已提前叫料，执行排料"
                        };
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");
                        // DischargeRun runs only after ButtonDischargeJudge returns true; a false
                        // result is only logged, and nothing is retried from this method.
                        DischargeRun();
                    }
                    else
                    {
                        arrLog = new ArrayList()
                        {
                            "密炼机已提前叫料，没有段可以排料"
                        };
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");
                    }
                }
                else
                {
                    arrLog = new ArrayList()
                    {
                        "工控本地端无法进行排料判断"
                    };
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 判断主磅远端控制 默认可以正常排料
        /// </summary>
        /// <param name="SectionDischargeRemoteCall"></param>
        /// <param name="RemoteCall"></param>
        protected override bool HostReadyDischargeJudge(bool SectionDischargeRemoteCall, bool RemoteCall)
        {
            // Returns true when the system is in local mode or when the section-level or
            // scale-level remote call is set. Example: remote mode with both flags false gives
            // false, and local mode gives true even with both flags false.
            try
            {
                if (SystemState.Loacl || SectionDischargeRemoteCall || RemoteCall)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
                // An exception counts as not ready, so a failure never leads to a discharge.
                return false;
            }
        }
        /// <summary>
        /// 发送主磅叫料信号
        /// </summary>
        protected override void OnMixerCallHost(string LineNo)
        {
            // Only calls the base; it is kept as a separate override point next to the other call
            // handlers.
            base.OnMixerCallHost(LineNo);
        }
        /// <summary>
        /// 密炼机启动
        /// </summary>
        /// <param name="MixingNo">密炼机号</param>
        public override void MixerStart(int MixingNo = 0)
        {
            try
            {
                // Only the first in-production work order is used, and its number and current
                // batch are sent to the mixer.
                WorkOrderModel WorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrder != null)
                {
                    arrLog = new ArrayList() { "主磅工单号" + WorkOrder.WorkOrderNo };
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Mixer");
                    // The null-conditional call skips the start quietly when the constructor
                    // failed before MixerMachine was created.
                    MixerMachine?.MixerStart(WorkOrder.WorkOrderNo, WorkOrder.CurrentBatch);
                }
                else
                {
                    arrLog = new ArrayList() { "没有正在生产的工单" };
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Mixer");
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 密炼机复位
        /// </summary>
        /// <param name="MixingNo">密炼机号</param>
        public override void MixerReset(int MixingNo = 0)
        {
            // Clears every pending discharge request before the mixer is reset, so no old
            // RemoteCall can start a discharge after the restart.
            try
            {
                //初始化排料请求
                if (RubberScale != null)
                {
                    RubberScale.ScaleProperty.RemoteCall = false;
                }
                //初始化分段排料请求
                if (listWorkOrders != null && listWorkOrders.Count > 0)
                {
                    // Only in-production orders whose SectionDischarges list is not null are
                    // cleared; null entries in the list are skipped.
                    foreach (var item in listWorkOrders)
                    {
                        if (item != null && item.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction && item.SectionDischarges != null)
                        {
                            item.SectionDischarges.ForEach(rc =>
                            {
                                rc.RemoteCall = false;
                            });
                        }
                    }
                }

                // Dispose comes before Restart, so the mixer's old state is released before it
                // starts again.
                MixerMachine?.Dispose();
                MixerMachine?.Restart();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 切换语言包,并且重置人工配料说明
        /// </summary>
        public override void ChangeLanguage()
        {
            // The base language is switched first, and then the mixer's own text package.
            try
            {
                base.ChangeLanguage();
                //修改密炼机的语言包
                MixerMachine?.ChangeLanguage();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 密炼机主体变化批次
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        /// <param name="Batch"></param>
        /// <param name="IsHost"></param>
        protected override void OnWorkOrderBatchChange(string WorkOrderNo, int Batch, bool IsHost = true)
        {
            // With the mixer in control mode, only batch changes not flagged as host (IsHost
            // false) are passed to the base. With the mode off, every change is passed, so the
            // host batch is then handled by the base.
            try
            {
                if (MixerMachine.MixerValveState.MixerControlMode == true)
                {
                    if (IsHost == false)
                    {
                        base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                    }
                }
                else
                {
                    base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        #endregion
        /// <summary>
        /// 密炼机报警
        /// </summary>
        private void MixerMachine_OnAlarm(List<Item> AlarmItems)
        {
            // Holds the shared alarm-list lock for the whole update, so the added alarms and the
            // AlarmChange notice are applied as one step.
            try
            {
                lock (AlarmMsg.AlarmLists.LockRefresh)
                {
                    foreach (var alarm in AlarmItems)
                    {
                        // A SysAlarmModel is built for every item, but only items whose Value is
                        // true are added; cleared items reach AlarmMsg only through AlarmChange
                        // below.
                        SysAlarmModel sysAlarm = new SysAlarmModel();
                        sysAlarm.AlarmGroup = alarm.Name;
                        sysAlarm.AlarmCode = alarm.LanguageCode;
                        sysAlarm.MachineID = MachineAttribute.MachineID;
                        // The cast throws when Value is not a boxed bool; the catch logs it, the
                        // lock is still released, and the rest of the list is not processed.
                        if ((bool)alarm.Value)
                        {
                            AddMachineAlarm(sysAlarm);
                        }
                    }
                    // The 20 or 10 matches the Num of the mixer server chosen in the constructor,
                    // and AlarmChange receives the whole list, including alarms that are off; an
                    // empty list sends no notice.
                    if (AlarmItems.Count > 0) AlarmMsg.AlarmChange(MachineAttribute.UseHighMixerControl ? 20 : 10, AlarmItems);
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 更新工单批次
        /// </summary>
        /// <param name="WorkOrderEnd"></param>
        /// <param name="EndBatch"></param>
        /// <returns></returns>
        public override int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch = 0)
        {
            // Returns the batch count the base reports for the in-production order, or 0 when
            // there is no such order or an error occurs.
            try
            {
                int batche = 0;
                var WorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrder != null)
                {
                    batche = base.UpdateWorkOrderBatch(WorkOrderEnd, EndBatch);
                    // Copies the new batch count into the mixer's current order only when the
                    // work-order numbers match, so the check in MixerMachine_OnReceiveData
                    // compares CurrentBatch against the updated count.
                    if (WorkOrder.WorkOrderNo == MixerMachine.CurrentWorkOrder.WorkOrderNo)
                    {
                        MixerMachine.CurrentWorkOrder.Batch = batche;
                    }
                    return batche;
                }
                return 0;
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
                return 0;
            }
        }

        /// <summary>
        /// 创建工艺数据库
        /// </summary>
        public void CreateProcessDataBase()
        {
            try
            {
                // The database work runs on a thread-pool task, so the constructor is not held up
                // by it; errors inside the task are logged there.
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // The names follow the pattern "AMMWS" + four-digit year + "0101" or
                        // "0701", and the year is chosen by the current month below.
                        var dt = DateTime.Now;
                        // Any moment after midnight starting the 1st of December creates next
                        // year's 0101 database ahead of time. From July through the end of
                        // November, no 0101 database is created.
                        if (dt > new DateTime(dt.Year, 12, 1))
                        {
                            if (!isAdd01)
                            {
                                dbName = "AMMWS" + (dt.Year + 1) + "0101";
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        else if (dt < new DateTime(dt.Year, 7, 1))
                        {
                            if (!isAdd01)
                            {
                                dbName = "AMMWS" + dt.Year + "0101";
                                // For a date in March, only the current year's 0101 database is
                                // created, because the 0701 check below needs a date after the 1st
                                // of June.
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }

                        // Any time after the 1st of June, to the end of the year, creates the
                        // current year's 0701 database. In June both this and the 0101 branch
                        // above match, so both databases are created; in December, next year's
                        // 0101 and this year's 0701 are both created.
                        if (dt > new DateTime(dt.Year, 6, 1) && dt <= new DateTime(dt.Year + 1, 1, 1))
                        {
                            if (!isAdd07)
                            {
                                dbName = "AMMWS" + dt.Year + "0701";
                                // dbName is shared by both branches and ends up holding the last
                                // name that was tried.
                                isAdd07 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Erro);
                    }
                
                });
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }

        /// <summary>
        /// 发送线程
        /// </summary>
        private void SendThreads()
        {
            try
            {
                // Returns early when MQTT is disabled, so no loop starts without a client.
                if (icmqttRealTime == null) return;
                System.Threading.Tasks.Task SendManager = new System.Threading.Tasks.Task(new Action(() =>
                {
                    try
                    {
                        // Publishes the three topics one after another about once a second. Each
                        // Send method catches its own errors, so one failing topic does not stop
                        // the others or the loop.
                        while (true)
                        {
                            SendMixerCurrentProduction();       //生产信息线程
                            SendMixerProcessRealTime();         //工艺实时线程
                            SendMixerState();                   //工艺阀门线程
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.System);
                    }
                }));
                // The task is built and then started with Start(); it runs until an exception from
                // the loop itself escapes to the catch, which ends the loop.
                SendManager.Start();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 推送工艺实时信息
        /// </summary>
        private void SendMixerProcessRealTime()
        {
            try
            {
                // The topic contains the machine ID, so each machine publishes under its own
                // monitor/json/M branch.
                if (icmqttRealTime == null) return;
                //主题内容
                string topic = string.Format("monitor/json/M/{0}/ProcessRealTime", MachineAttribute.MachineID);
                // The monitor object is filled with constant set and actual values for
                // temperature, pressure, speed, time, current and power; none of them is read from
                // the mixer.
                MixerMonitor mixer = new MixerMonitor();
                mixer.SetTemp = 96M;
                mixer.ActTemp = 45M;
                mixer.SetPressure = 82M;
                mixer.ActPressure = 151M;
                mixer.SetSpeed = 12M;
                mixer.ActSpeed = 22M;
                mixer.SetTime = 85M;
                mixer.ActTime = 56M;
                mixer.ActCurrent = 54M;
                mixer.ActPower = 25M;
                mixer.SetCurrent = 59M;

                //消息内容
                string payload = JsonConvert.SerializeObject(mixer);
                // AtMostOnce means a message lost while the client is disconnected is not sent
                // again; the next cycle publishes a fresh one.
                icmqttRealTime.Publish(topic, payload, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 推送当前生产信息
        /// </summary>
        private void SendMixerCurrentProduction()
        {
            try
            {
                // Without a rubber scale there is no production to publish.
                if (icmqttRealTime == null || RubberScale == null) return;
                //主题内容
                string topic = string.Format("monitor/json/M/{0}/CurrentProductions", MachineAttribute.MachineID);
                // All fields come from the rubber scale's current measuring section, so the topic
                // shows the section being weighed.
                RubberModel mixer = new RubberModel();
                mixer.CurrentSection = RubberScale.MeasuringSection.Section;
                mixer.CurrentBatch = RubberScale.MeasuringSection.CurrentBatch;
                mixer.WorkOrderNo = RubberScale.MeasuringSection.WorkOrderNo;
                mixer.Batch = RubberScale.MeasuringSection.Batch;
                mixer.FormulaName = RubberScale.MeasuringSection.FormulaName;
                mixer.FormulaNo = RubberScale.MeasuringSection.FormulaNo;
                //消息内容
                string payload = JsonConvert.SerializeObject(mixer);
                icmqttRealTime.Publish(topic, payload, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 推送密炼机阀门状态
        /// </summary>
        private void SendMixerState()
        {
            try
            {
                // MixerMachine is read without a null check; if it was never created, the
                // exception is logged every cycle and nothing is published.
                if (icmqttRealTime == null) return;
                //主题内容
                string topic = string.Format("monitor/json/M/{0}/MixerState", MachineAttribute.MachineID);
                // Only three valve position flags are sent: top ram up, feeding door open and
                // discharge door open.
                MixerState mixer = new MixerState();
                mixer.TopRamUpEnough = MixerMachine.MixerValveState.TopRamUpEnough;
                mixer.FeedingDoorOpenEnough = MixerMachine.MixerValveState.FeedingDoorOpenEnough;
                mixer.OpenDischargeDoorEnough = MixerMachine.MixerValveState.OpenDischargeDoorEnough;
                //消息内容
                string payload = JsonConvert.SerializeObject(mixer);
                icmqttRealTime.Publish(topic, payload, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// MQTT连接成功
        /// </summary>
        private void icmqttSystem_Connected()
        {
            try
            {
                // Only logs the connection; no topics are subscribed here.
                List<string> StrList = new List<string>();
                StrList.Add("MQTT连接成功");
                Log.GetIns().WriteReadmeLog(StrList, Log.LogType.System);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// MQTT断开连接
        /// </summary>
        private void icmqttSystem_Disconnected()
        {
            try
            {
                // Only logs the disconnect; this handler does not reconnect.
                List<string> StrList = new List<string>();
                StrList.Add("MQTT连接失败");
                Log.GetIns().WriteReadmeLog(StrList, Log.LogType.System);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }

        /// <summary>
        /// Runs when the mixer reports the rubber process is done; the base handling runs only in
        /// mixer control mode with the system remote, and otherwise the event is just logged.
        /// </summary>
        private void MixerMachine_OnRubberProcessEnd(MixerAttribute MixerProperty)
        {
            try
            {
                arrLog = new ArrayList()
                {
                    "入胶小料工艺完成"
                };
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Status, "Process");

                if (MixerMachine.MixerValveState.MixerControlMode == true && SystemState.Remote == true)
                {
                    OnMixerRubberProcessEnd();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 胶料工艺完成
        /// </summary>
        protected override void OnMixerRubberProcessEnd()
        {
            // Only calls the base; it is kept as an override point alongside the other rubber
            // handlers.
            base.OnMixerRubberProcessEnd();
        }

        /// <summary>
        /// 胶料扫码排料
        /// </summary>
        protected override void ProcessRubberScanDischarge()
        {
            // In mixer control mode with the system remote, the scan discharge waits for the scan
            // scale's RemoteCall; in local mode it runs without that check.
            try
            {
                if (MixerMachine.MixerValveState.MixerControlMode == true && SystemState.Remote == true)
                {
                    // A null RubberScaleScan skips the discharge instead of throwing.
                    if (RubberScaleScan != null && RubberScaleScan.ScaleProperty.RemoteCall == true)
                    {
                        base.ProcessRubberScanDischarge();
                    }
                }
                else if (SystemState.Loacl)
                {
                    base.ProcessRubberScanDischarge();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 进行胶料扫码排料完成判断
        /// </summary>
        protected override void ProcessRubberScanComplete()
        {
            try
            {
                // Completion in remote mode needs the scan scale's RubberProcessEnd flag. This is
                // a different flag from the RemoteCall that gates the discharge step.
                if (MixerMachine.MixerValveState.MixerControlMode == true && SystemState.Remote == true)
                {
                    if (RubberScaleScan != null && RubberScaleScan.ScaleProperty.RubberProcessEnd == true)
                    {
                        base.ProcessRubberScanComplete();
                    }
                }
                else if (SystemState.Loacl)
                {
                    base.ProcessRubberScanComplete();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 人工入胶排料
        /// </summary>
        protected override void ProcessManualScaleDischarge()
        {
            // Same gate as the scan discharge, applied to the manual scale: it needs RemoteCall in
            // remote mixer-control mode and runs without it in local mode.
            try
            {
                //判断当前密炼机状态股东， 如果是手动 则密炼机自己判断 否则本地在判断
                if (MixerMachine.MixerValveState.MixerControlMode == true && SystemState.Remote == true)
                {
                    if (ManualScale != null && ManualScale.ScaleProperty.RemoteCall == true)
                    {
                        base.ProcessManualScaleDischarge();
                    }
                }
                else if (SystemState.Loacl)
                {
                    base.ProcessManualScaleDischarge();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
        /// <summary>
        /// 进行人工配料排料完成判断
        /// </summary>
        protected override void ProcessManualScaleComplete()
        {
            try
            {
                // Completion of manual batching in remote mode waits for the manual scale's
                // RubberProcessEnd flag; local mode completes without it.
                if (MixerMachine.MixerValveState.MixerControlMode == true && SystemState.Remote == true)
                {
                    if (ManualScale != null && ManualScale.ScaleProperty.RubberProcessEnd == true)
                    {
                        base.ProcessManualScaleComplete();
                    }
                }
                else if (SystemState.Loacl)
                {
                    base.ProcessManualScaleComplete();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // The base resources are released first, and then the mixer's OPC session.
            try
            {
                base.Dispose();

                // The check covers both a missing mixer and a mixer with no open session, so
                // Dispose can be called after a failed construction.
                if (MixerMachine != null && MixerMachine.OpcuaSession != null)
                {
                    MixerMachine.OpcuaSession.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.System);
            }
        }
    }
}

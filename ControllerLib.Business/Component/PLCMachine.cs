/*
 * Connects one machine to its PLC over two OPC sessions: a machine session on the server numbered
 * 100 with the machine's comm type, and a system session on the server numbered 1000. The
 * constructor builds a scale object for each host-scale slot that has a server numbered slot+1,
 * then creates both sessions. Each session's connect callback sets up its subscriptions. Handshake
 * changes update the shared SystemState flags, and alarm changes update the per-scale alarm lists
 * and the alarm tables under the shared refresh lock. A comm type of 1 to 9 selects the Opcua
 * classes, and any other value selects the ZJ classes.
 */
using Common;
using ControllerLib.Business.CommonControl;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Event;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Common.Log;
using Device = Opc.Ua.Reference.Client.Device;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// OPCUA设备
    /// </summary>
    public class PLCMachine : CustomMachine
    {
        #region 设备属性
        #region 系统层OPCUA配置

        /// <summary>
        /// OpcUa配置
        /// </summary>
        public IOpcuaConfig SystemZJConfig;

        /// <summary>
        /// OpcUa会话（监控PC清空归零报警、消报警、缺料等消息）
        /// </summary>
        public IOpcuaSession MachineSystemSession;

        /// <summary>
        /// OPC服务（PC监控清除归零）
        /// </summary>
        Device.Server MachineZJServer;

        /// <summary>
        /// OPCUA报警订阅
        /// </summary>
        IOpcuaSubscription PCAlarmScalesSubscription;

        #endregion

        #region OPCUA设备配置

        /// <summary>
        /// OpcUa配置
        /// </summary>
        public IOpcuaConfig OpcuaConfig;

        /// <summary>
        /// 设备OpcUa会话
        /// </summary>
        private IOpcuaSession MachineOpcuaSession;

        /// <summary>
        /// OpcUa监控信号订阅（进料要求，进料完成，请求配方完成，下料要求，下料完成，工位请求，工位到位，同步状态，起动，暂停，复位）
        /// </summary>
        IOpcuaSubscription OpcuaHandshakeScalesSubscription;

        /// <summary>
        /// OpcUa报警订阅
        /// </summary>
        private IOpcuaSubscription[] OpcuaAlarmScalesSubscription;

        /// <summary>
        /// OPC服务（整包通信）
        /// </summary>
        Device.Server MachineOpcServer;
        /// <summary>
        /// OPC组
        /// </summary>
        IOpcuaGroup OpcGroupReady;

        /// <summary>
        /// OPC组
        /// </summary>
        IOpcuaGroup OpcGroupPause;

        /// <summary>
        /// 复位
        /// </summary>
        IOpcuaGroup OpcGroupReset;
        /// <summary>
        /// 自动/手动
        /// </summary>
        IOpcuaGroup OpcGroupAM;

        /// <summary>
        /// 控制灯
        /// </summary>
        IOpcuaGroup OpcGroupLight;

        /// <summary>
        /// 清除报警
        /// </summary>
        IOpcuaGroup ZJGroupAlarm;

        #endregion
        #endregion

        #region 内部属性
        object lockStart = new object();
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="systemConfig"></param>
        /// <param name="OpcServers"></param>
        /// <param name="RedisServices"></param>
        /// <param name="AlarmLanguage"></param>
        /// <param name="LanguageDic"></param>
        public PLCMachine(Dictionary<string, string> systemConfig, List<Device.Server> OpcServers, List<RedisService.DeviceItem.DeviceService> RedisServices, Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic)
            : base(systemConfig, OpcServers, RedisServices, AlarmLanguage, LanguageDic)
        {
            try
            {
                // The machine server is the entry whose comm type equals the machine's and whose
                // Num is 100. Any failure below, including none being found, goes to the catch at
                // the end of the constructor, which logs it; fields after the failing step stay
                // unset.
                MachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 100).FirstOrDefault();
                //构造OPC配置
                if (MachineOpcServer.CommType != 0 &&
                   MachineOpcServer.CommType < 10)
                {
                    // Comm types 1 to 9 take the OpcuaConfig path. Zero, negative values and 10 or
                    // more fall through to ZJConfig; the session and subscription setup below
                    // repeats the same test so all the parts match.
                    OpcuaConfig = new OpcuaConfig(MachineOpcServer);
                }
                else
                {
                    OpcuaConfig = new ZJConfig(MachineOpcServer);
                }

                // Slot i pairs with the server numbered i+1 and scale type i+1: slot 0 uses server
                // Num 1 and ScaleType 1. A slot with no matching server keeps whatever HostScales
                // already held, and later lookups skip null slots.
                for (int i = 0; i < HostScales.Count(); i++)
                {
                    Device.Server hostOPCServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == (i + 1)).FirstOrDefault();

                    if (hostOPCServer != null)
                    {
                        // Every scale shares this machine's OpcuaConfig and the current work
                        // order, and gets its own server. Its pipeline, discharge and
                        // middle-bucket settings come from the host-scale entry of the same index.
                        HostScales[i] = new ScalePLCEx(CurrentWorkOrder, systemConfig, new ScaleAttribute()
                        {
                            ScaleType = (ScaleTypeEnum)(i + 1),
                            PORL = MachineAttribute.HostScaleType[i].PL,
                            BlankingWay = MachineAttribute.HostScaleType[i].BlankingWay,
                            IsMiddleScale = MachineAttribute.HostScaleType[i].MiddleBucket,
                            SharedPipeline = MachineAttribute.HostScaleType[i].SamePipeline

                        }, OpcuaConfig, hostOPCServer);

                        // All seven handlers attached here have empty bodies in this class, so
                        // these scale events cause no machine-side action here.
                        HostScales[i].OnSendFormula += Scale_OnSendFormula;
                        HostScales[i].OnReceiveData += Scale_OnReceiveData;
                        HostScales[i].OnDischargeFlagComplete += CustomMachine_OnDischargeFlagComplete;
                        HostScales[i].OnDischargeComplete += Scale_OnDischargeComplete;
                        HostScales[i].OnCheckComplete += CustomMachine_OnCheckComplete;
                        HostScales[i].OnMiddleDischargeComplete += Scale_OnMiddleDischargeComplete;
                        HostScales[i].OnBucketStockChangeComplete += CustomMachine_OnBucketStockChangeComplete;
                    }
                }








                //构造会话 
                if (MachineOpcServer.CommType != 0 &&
                   MachineOpcServer.CommType < 10)
                {
                    // ConnectComplete is attached before Create, so the handler is already in
                    // place when the connection finishes, including when Create completes it right
                    // away.
                    MachineOpcuaSession = new OpcuaSession(OpcuaConfig, MachineOpcServer, "");
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;
                    MachineOpcuaSession.Create();
                }
                else
                {
                    MachineOpcuaSession = new ZJSession(OpcuaConfig, MachineOpcServer);
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;
                    MachineOpcuaSession.Create();
                }
                // The system PLC server is the one numbered 1000.
                MachineZJServer = OpcServers.Where(nn => nn.Num == 1000).FirstOrDefault();
                // The system session always uses the ZJ config and session, whatever the machine
                // server's comm type. Its connect callback sets up only the PC alarm subscription.
                SystemZJConfig = new ZJConfig(MachineZJServer);
                MachineSystemSession = new ZJSession(SystemZJConfig, MachineZJServer);
                MachineSystemSession.ConnectComplete += MachineSystemSession_ConnectComplete;
                MachineSystemSession.Create();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }

        }
        #endregion

        #region 方法
        /// <summary>
        /// 当OPCUA连接跟设备连接时
        /// </summary>
        /// <param name="Status"></param>
        private void MachineSystemSession_ConnectComplete(bool Status)
        {
            // The Status flag is not checked, so the alarm subscription is set up each time this
            // callback fires. A failure is only logged.
            try
            {
                InitPCAlarmSubscription();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }
        /// <summary>
        /// 当OPCUA连接跟设备连接时
        /// </summary>
        /// <param name="Status"></param>
        private void MachineOpcuaSession_ConnectComplete(bool Status)
        {
            // The order matters: both subscriptions exist before the work-order schedule and
            // bucket stock are refreshed and Restart(false) runs. Status is ignored here as well.
            try
            {
                InitHandshakeSubscription();
                InitAlarmSubscription();

                UpdateWorkOrderSchedule();
                UpdateBucketStockList();
                Restart(false);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }

        /// <summary>
        /// 基础通信-监控PC信号
        /// </summary>
        private void InitHandshakeSubscription()
        {
            try
            {
                // Only the group named "RealTime" with Num 1 is watched. If it is missing or has
                // no items, no handshake subscription is made and SystemState is never updated
                // from the PLC.
                if (MachineOpcServer != null)
                {
                    Device.Group group = MachineOpcServer.Groups.Where(n => n.Name == "RealTime" && n.Num == 1).FirstOrDefault();
                    if (group != null && group.Items != null)
                    {
                        if (MachineOpcServer.CommType != 0 &&
                        MachineOpcServer.CommType < 10)
                        {
                            // The same group items, subscription name and callback are used on
                            // both paths; only the subscription class differs, following the comm
                            // type test.
                            OpcuaHandshakeScalesSubscription = new OpcuaSubscription(MachineOpcuaSession, group.Items, "MachineHandshake", DataChangeHandshakeSubscription);
                        }
                        else
                        {
                            OpcuaHandshakeScalesSubscription = new ZJSubscription(MachineOpcuaSession, group.Items, "MachineHandshake", DataChangeHandshakeSubscription);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }
        /// <summary>
        /// 基础通信Item值更改
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            try
            {
                // Items whose ResultID is false are skipped. Each good item's ClientHandle picks
                // which SystemState flag to set, and handles other than 0 to 7 are ignored.
                foreach (Device.Item item in values)
                {
                    if (item.ResultID)
                    {
                        switch (item.ClientHandle)
                        {
                            case 0:
                                //PLC故障
                                SystemState.PLCError = (bool)item.Value;
                                break;
                            case 1:
                                //运行
                                SystemState.Running = (bool)item.Value;
                                if (SystemState.Running)
                                {
                                    // Once the PLC reports running, the loading state ends. A
                                    // false running value leaves Loading unchanged.
                                    SystemState.Loading = false;
                                }
                                break;
                            case 2:
                                //暂停
                                SystemState.Pause = (bool)item.Value;
                                break;
                            case 3:
                                //就绪
                                SystemState.Ready = (bool)item.Value;

                                break;
                            case 4:
                                //自动
                                SystemState.Auto = (bool)item.Value;
                                break;
                            case 5:
                                //手动
                                SystemState.Manual = (bool)item.Value;
                                break;
                            case 6:
                                //本地
                                SystemState.Loacl = (bool)item.Value;
                                break;
                            case 7:
                                //远程
                                SystemState.Remote = (bool)item.Value;
                                break;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }
        /// <summary>
        /// 系统清除报警OPC读取PC报警
        /// </summary>
        private void InitPCAlarmSubscription()
        {
            try
            {
                // The PC alarm group comes from the system server: the group named "Alarm" with
                // Num 1.
                if (MachineZJServer != null)
                {
                    Device.Group group = MachineZJServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (group != null && group.Items != null)
                    {
                        // The same items feed both a subscription, for reading, and a group, for
                        // writing back to the same tags. The group's write-complete handler is
                        // empty.
                        PCAlarmScalesSubscription = new ZJSubscription(MachineSystemSession, group.Items, "PCAlarm", DataChangePCAlarmSubscription);
                        ZJGroupAlarm = MachineSystemSession.CreateGroup(group.Items, "PCAlarm");
                        ZJGroupAlarm.AsyncWriteComplete += ZJGroupAlarm_AsyncWriteComplete;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }
        /// <summary>
        /// 系统清除报警OPC读取PC报警
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangePCAlarmSubscription(Opc.Ua.Reference.Client.Device.Item[] values, object requestHandle)
        {
            try
            {
                // This holds the alarm lists' refresh lock, the same lock the machine alarm
                // callback takes, so the two sessions' callbacks never change the alarm lists at
                // the same time.
                lock (AlarmMsg.AlarmLists.LockRefresh)
                {
                    List<Item> lstItem = new List<Item>();
                    foreach (Device.Item item in values)
                    {
                        if (item.ResultID)
                        {
                            switch (item.ClientHandle)
                            {
                                // ClientHandle 1 also sets the remote database flag. Every good
                                // item, including that one, is also processed as an alarm below.
                                case 1:
                                    SystemState.RemoteDatabaseConnection = (bool)item.Value;
                                    break;
                                default:
                                    break;
                            }

                            ControllerModel.SysAlarmModel model = new ControllerModel.SysAlarmModel();
                            model.AlarmGroup = item.Name;
                            model.AlarmCode = item.LanguageCode;
                            model.MachineID = MachineAttribute.MachineID;
                            // Each item with a good ResultID is passed on, whether its value is
                            // true or false, so AlarmChange sees both raised and cleared states.
                            // Only true values add a machine alarm.
                            lstItem.Add(item);
                            if ((bool)item.Value)
                            {
                                AddMachineAlarm(model);
                            }
                        }
                    }
                    // The key 1000 matches the Num of the system server. Unlike the machine alarm
                    // path, this call happens even when the list is empty.
                    AlarmMsg.AlarmChange(1000, lstItem);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }



        /// <summary>
        /// OPCUA异步读写
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        private void ZJGroupAlarm_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
        }

        /// <summary>
        /// 系统层OpcUa
        /// </summary>
        private void InitAlarmSubscription()
        {
            try
            {
                // The machine alarm group is the group named "Alarm" with Num 1 on the machine
                // server.
                if (MachineOpcServer != null)
                {
                    Device.Group group = MachineOpcServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (group != null && group.Items != null)
                    {
                        List<List<Item>> lstItems = new List<List<Item>>();
                        int num = 100;
                        // The items are split into blocks of 100. Take(num).Skip(i) gives items i
                        // to num-1. For 250 items: 0–99, then Take(200).Skip(100) gives 100–199,
                        // then Take(300).Skip(200) gives 200–249, for three subscriptions.
                        for (int i = 0; i < group.Items.Count; i += 100)
                        {
                            lstItems.Add(group.Items.Take(num).Skip(i).ToList());
                            num += 100;
                        }
                        // There is one subscription per block, all sharing the machine session and
                        // the same callback. A rerun of this method after a reconnect replaces the
                        // array.
                        OpcuaAlarmScalesSubscription = new IOpcuaSubscription[lstItems.Count()];
                        for (int i = 0; i < OpcuaAlarmScalesSubscription.Length; i++)
                        {
                            if (MachineOpcServer.CommType != 0 &&
                        MachineOpcServer.CommType < 10)
                            {
                                OpcuaAlarmScalesSubscription[i] = new OpcuaSubscription(MachineOpcuaSession, lstItems[i], "Alarm", DataChangeAlarmSubscription);
                            }
                            else
                            {
                                OpcuaAlarmScalesSubscription[i] = new ZJSubscription(MachineOpcuaSession, lstItems[i], "Alarm", DataChangeAlarmSubscription);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }

        /// <summary>
        /// Item值更改
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangeAlarmSubscription(Device.Item[] values, object requestHandle)
        {
            try
            {
                // This takes the same refresh lock as the PC alarm callback. Scale alarm-state
                // updates are queued to the UI dispatcher and run after the lock is released.
                lock (AlarmMsg.AlarmLists.LockRefresh)
                {
                    List<Item> lstItem = new List<Item>();

                    foreach (Opc.Ua.Reference.Client.Device.Item AlarmItem in values)
                    {
                        if (AlarmItem.ResultID)
                        {
                            ControllerModel.SysAlarmModel model = new ControllerModel.SysAlarmModel();
                            model.AlarmGroup = AlarmItem.Name;
                            model.AlarmCode = AlarmItem.LanguageCode;
                            model.MachineID = MachineAttribute.MachineID;

                            //报警状态
                            if (AlarmItem.Type == "1")
                            {
                                if (HostScales.Count() > 0)
                                {
                                    // BeginInvoke queues the update on the WPF dispatcher thread
                                    // and returns at once. The closure reads AlarmItem.Value when
                                    // it runs, not when it is queued.
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        try
                                        {
                                            // ServerHandle is 1-based. Handle 3 needs at least 3
                                            // entries and writes index 2. Any exception inside the
                                            // queued action is caught and logged there, because
                                            // the outer catch cannot see it.
                                            if (HostScales[0].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                            {
                                                HostScales[0].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
                                        }
                                    }));
                                }

                            }
                            else if (AlarmItem.Type == "2")
                            {
                                // This does the same for the second scale, but only when at least
                                // two host-scale slots exist.
                                if (HostScales.Count() > 1)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        try
                                        {
                                            if (HostScales[1].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                            {
                                                HostScales[1].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
                                        }
                                    }));
                                }

                            }
                            else if (AlarmItem.Type == "3")
                            {
                                // This does the same for the third scale, but only when at least
                                // three slots exist.
                                if (HostScales.Count() > 2)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        try
                                        {
                                            if (HostScales[2].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                            {
                                                HostScales[2].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
                                        }
                                    }));
                                }
                            }


                            // Good items are recorded whatever their value, so cleared alarms
                            // reach AlarmChange too. Only true values add a machine alarm.
                            lstItem.Add(AlarmItem);
                            if ((bool)AlarmItem.Value)
                            {
                                AddMachineAlarm(model);
                            }
                        }
                    }
                    // The key 100 matches the Num of the machine server. The alarm tables are
                    // updated only when this batch had at least one good item.
                    if (lstItem.Count > 0)
                        AlarmMsg.AlarmChange(100, lstItem);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }

        #region CustomEvent
        private void Scale_OnSendFormula(ScaleAttribute ScaleProperty)
        {

        }

        private void Scale_OnReceiveData(ScaleAttribute ScaleProperty)
        {

        }

        private void CustomMachine_OnDischargeFlagComplete(ScaleAttribute ScaleProperty)
        {


        }

        private void Scale_OnDischargeComplete(ScaleAttribute ScaleProperty)
        {
        }

        private void CustomMachine_OnCheckComplete(ScaleAttribute ScaleProperty)
        {


        }

        private void Scale_OnMiddleDischargeComplete(ScaleAttribute ScaleProperty)
        {

        }

        private void CustomMachine_OnBucketStockChangeComplete(ScaleAttribute ScaleProperty)
        {


        }
        #endregion

        #region Action
        /// <summary>
        /// 下发配方
        /// </summary>
        private void OnSendFormula()
        {
            // The order used is the first one in production. Each scale formula is matched to a
            // host scale by ScaleType, and null slots are skipped.
            try
            {
                //找到当前生产的工单
                WorkOrderModel currentWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                ///验证配方生产工单是否都不为空
                if (currentWorkOrder != null && currentWorkOrder.ScaleFormulaModels != null)
                {
                    // Each formula in the order is handled on its own. A formula with no matching
                    // scale logs a notice under "Formula" and the loop goes on to the next one.
                    foreach (ScaleFormulaModel scaleFormula in currentWorkOrder.ScaleFormulaModels)
                    {
                        Scales.ScaleEx scale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == scaleFormula.ScaleType).FirstOrDefault();
                        //验证配方及称信息不为NULL
                        if (scale != null)
                        {
                            // The sections are deep-copied so the scale gets its own section list,
                            // not the work order's. FormulaWrite then sends them using that copy.
                            scale.MeasuringSections = scaleFormula.SectionFormulaModels.DeepCopy();
                            scale.FormulaWrite();
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("配方异常 OnSendFormula 不存在秤");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.Notice, "Formula");
                        }
                    }
                }
                else
                {
                    // This notice is logged when no order is in production or the order has no
                    // scale formulas; nothing is written to any scale.
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到正在下载的工单 OnSendFormula 不存在生产的工单");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.Notice, "Formula");

                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }

        /// <summary>
        /// 上传实际配方
        /// </summary>
        private void OnReceiveData()
        {
        }


        /// <summary>
        /// 系统启动
        /// </summary>
        public override void SystemStart()
        {
            // Startup depends on GetWorkOrder with the machine's lines and true. On success only
            // log entries follow here.
            try
            {

                arrLog = new ArrayList();
                arrLog.Add("执行系统启动前");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.Notice, "Station");
                arrLog = new ArrayList();
                arrLog.Add("执行系统启动");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.Notice, "Station");
                //设置当前生产工单
                if (GetWorkOrder(MachineAttribute.Lines, true))
                {
                    arrLog = new ArrayList();
                    arrLog.Add("Ready方法执行前");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.Notice, "Station");
                    arrLog = new ArrayList();
                    arrLog.Add("Ready方法执行后");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.Notice, "Station");
                    
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("系统启动失败");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.Notice, "Station");
                    // When no work order can be set, the loading state is cleared.
                    SystemState.Loading = false;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.PCOnlyInformer);
            }
        }


        #endregion
        #endregion
    }
}

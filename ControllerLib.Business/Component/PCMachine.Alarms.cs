/*
 * Listens to PLC signals and turns them into machine state and alarm records, and also applies
 * formula thresholds read from the database to the in-memory work orders.
 * InitHandshakeSubscription, InitPCAlarmSubscription and InitAlarmSubscription each pick one
 * configured item group and subscribe to it. Their handlers run per batch of changed items and
 * route each item by its handle or type into SystemState, the handshake objects, the belting
 * values, HostScales and the alarm list. The two alarm handlers share the
 * AlarmMsg.AlarmLists.LockRefresh lock, so their batches never interleave; the handshake handler
 * uses its own lock. The remaining methods react to work-order list events, to the mixer's call
 * for the host scale, and to queries for the work order in production.
 */
using CommonControl;
using ControllerDAL;
using ControllerLib.App;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Convert.Monitor;
using ControllerLib.Business.Enum;
using ControllerLib.Business.LanguageHost;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;

namespace ControllerLib.Business.Component
{
    public partial class PCMachine : CustomMachine
    {
        #region 反馈和报警

        #region 报警

        /// <summary>
        /// Takes the written items and the request handle, the same parameters as the group
        /// write-complete callbacks, so it can be attached as one of them.
        /// </summary>
        private void OpcGroupPause_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {


            }
            catch (Exception ex)
            {

                // Exceptions are logged to the machine log and swallowed, so the caller gets no
                // error back.
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
        }


        /// <summary>
        /// 订阅内容
        /// </summary>
        private void InitHandshakeSubscription()
        {
            try
            {
                // Without a configured OPC server nothing is subscribed, and
                // OpcuaHandshakeScalesSubscription keeps whatever value it had.
                if (MachineOpcServer != null)
                {
                    // Only the first group named "RealTime" with Num 1 is used; any other matching
                    // group is ignored.
                    var item = MachineOpcServer.Groups.Where(n => n.Name == "RealTime" && n.Num == 1)
                        .FirstOrDefault();
                    if (item != null && item.Items != null)
                    {
                        // CommType 0 or any value of 10 and above selects ZJSubscription, and
                        // values 1 to 9 select OpcuaSubscription; both report to
                        // DataChangeHandshakeSubscription under the name "MachineHandshake".
                        if (MachineOpcServer.CommType == 0 || MachineOpcServer.CommType >= 10)
                        {
                            // Each call replaces the reference held in
                            // OpcuaHandshakeScalesSubscription with the new subscription.
                            OpcuaHandshakeScalesSubscription = new ZJSubscription(MachineOpcuaSession, item.Items,"MachineHandshake",DataChangeHandshakeSubscription);
                        }
                        else
                        {
                            OpcuaHandshakeScalesSubscription =
                               new OpcuaSubscription(MachineOpcuaSession, item.Items, "MachineHandshake", DataChangeHandshakeSubscription);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }

        }

        /// <summary>
        /// 订阅处理
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            // A failed cast, for example a non-bool Value on a bool handle, ends the loop at that
            // item; the rest of the batch is not applied and the exception is only logged.
            try
            {
                // Subscription callbacks can arrive concurrently, and this lock keeps one batch's
                // writes to SystemState and the handshake values from interleaving with another's.
                lock (HandshakeSubscription)
                {
                    foreach (Item item in values)
                    {
                        // Items with a false ResultID are skipped, so the target keeps its last
                        // good value.
                        if (item.ResultID)
                        {
                            // The client handle picks the target: 0 to 16 feed SystemState, and
                            // 101–104, 201–204, 301–304, 401–404, 501–504 and 601–604 feed the
                            // Start, Request, Receive and Complete flags of six handshake objects.
                            // 701 to 707 feed BeltingRealTimeValue, and any other handle is
                            // ignored.
                            switch (item.ClientHandle)
                            {
                                case 0:
                                    SystemState.PLCError = (bool)item.Value; break;
                                case 1:
                                    // The running signal is written both to the handshake value
                                    // and to SystemState.Running.
                                    RunningHandshakeValue.SinglePoint = (bool)item.Value;
                                    SystemState.Running = (bool)item.Value;
                                    // A rising Running clears Loading; a false Running leaves
                                    // Loading unchanged.
                                    if (SystemState.Running)
                                    {
                                        SystemState.Loading = false;
                                    }
                                    break;
                                case 2:
                                    SystemState.Pause = (bool)item.Value; break;
                                case 3:
                                    SystemState.Ready = (bool)item.Value; break;
                                case 4:
                                    SystemState.Auto = (bool)item.Value; break;
                                case 5:
                                    SystemState.Manual = (bool)item.Value; break;
                                case 6:
                                    SystemState.Loacl = (bool)item.Value; break;
                                case 7:
                                    SystemState.Remote = (bool)item.Value; break;
                                case 8:
                                    SystemState.ACallLight = (bool)item.Value; break;
                                case 9:
                                    SystemState.BCallLight = (bool)item.Value; break;
                                case 10:
                                    SystemState.AMeteringlLight = (bool)item.Value; break;
                                case 11:
                                    SystemState.BMeteringlLight = (bool)item.Value; break;
                                case 12:
                                    SystemState.ADischargeLight = (bool)item.Value; break;
                                case 13:
                                    SystemState.BDischargeLight = (bool)item.Value; break;
                                case 14:
                                    SystemState.AReadyLight = (bool)item.Value; break;
                                case 15:
                                    SystemState.BReadyLight = (bool)item.Value; break;
                                case 16:
                                    // An unboxing cast must name the exact boxed type, so a Byte
                                    // of 1 means the value is boxed as Int16, and any other Byte
                                    // means Int32, which is then narrowed. In the default
                                    // unchecked context, an Int32 of 70000 becomes 70000 − 65536 =
                                    // 4464.
                                    if (item.Byte == 1)
                                    {
                                        SystemState.LineNo = (Int16)item.Value;
                                    }
                                    else
                                    {
                                        SystemState.LineNo = (Int16)(Int32)item.Value;
                                    };
                                    break;
                                // 101 是A的起始信号
                                case 101:
                                    // Every four-handle block keeps the same order: +1 Start, +2
                                    // Request, +3 Receive, +4 Complete.
                                    PLCRequestHandshakeA_Call.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 102:
                                    PLCRequestHandshakeA_Call.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 103:
                                    PLCRequestHandshakeA_Call.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 104:
                                    PLCRequestHandshakeA_Call.handshakeValue.Complete = (bool)item.Value;
                                    break;
                                // 201 是B的起始信号
                                case 201:
                                    PLCRequestHandshakeB_Call.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 202:
                                    PLCRequestHandshakeB_Call.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 203:
                                    PLCRequestHandshakeB_Call.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 204:
                                    PLCRequestHandshakeB_Call.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                //301-304 是PA的交互信号
                                case 301:
                                    PCRequestHandshakeA_DischargeComplete.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 302:
                                    PCRequestHandshakeA_DischargeComplete.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 303:
                                    PCRequestHandshakeA_DischargeComplete.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 304:
                                    PCRequestHandshakeA_DischargeComplete.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                //401-404 是PLC的交互信号
                                case 401:
                                    PCRequestHandshakeRestart.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 402:
                                    PCRequestHandshakeRestart.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 403:
                                    PCRequestHandshakeRestart.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 404:
                                    PCRequestHandshakeRestart.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                //501-504 是PLC的交互信号
                                case 501:
                                    PCRequestHandshakeStop.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 502:
                                    PCRequestHandshakeStop.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 503:
                                    PCRequestHandshakeStop.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 504:
                                    PCRequestHandshakeStop.handshakeValue.Complete = (bool)item.Value;
                                    break;

                                case 601:
                                    PCRequestHandshakeB_DischargeComplete.handshakeValue.Start = (bool)item.Value;
                                    break;
                                case 602:
                                    PCRequestHandshakeB_DischargeComplete.handshakeValue.Request = (bool)item.Value;
                                    break;
                                case 603:
                                    PCRequestHandshakeB_DischargeComplete.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                case 604:
                                    PCRequestHandshakeB_DischargeComplete.handshakeValue.Complete = (bool)item.Value;
                                    break;
                                 
                                case 701:
                                    // The 700 block copies belt state flags one to one into
                                    // BeltingRealTimeValue.
                                    BeltingRealTimeValue.IsDischarging=(bool)item.Value;
                                    break;
                                case 702:
                                    BeltingRealTimeValue.BeltBagSensor = (bool)item.Value;
                                    break;
                                case 703:
                                    BeltingRealTimeValue.DischargeValveOpen = (bool)item.Value;
                                    break;
                                case 704:
                                    BeltingRealTimeValue.DischargeValveClose = (bool)item.Value;
                                    break;
                                case 705:
                                    BeltingRealTimeValue.BeltingForward = (bool)item.Value;
                                    break;
                                case 706:
                                    BeltingRealTimeValue.BeltingReversal = (bool)item.Value;
                                    break;
                                case 707:
                                    BeltingRealTimeValue.IsAutoMode = (bool)item.Value;
                                    break;
                                // Unknown handles are dropped without logging.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
        }
        #endregion

        /// <summary>
        /// 订阅内容
        /// </summary>
        private void InitPCAlarmSubscription()
        {
            try
            {
                // Unlike the other two init methods, this one reads its group from MachineZJServer
                // and uses MachineSystemSession.
                if (MachineZJServer != null)
                {
                    // Only the first group named "Alarm" with Num 1 on that server is used.
                    var item = MachineZJServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (item != null && item.Items != null)
                    {

                        // The subscription delivers change batches to
                        // DataChangePCAlarmSubscription.
                        PCAlarmScalesSubscription =
                              new ZJSubscription(MachineSystemSession, item.Items, "PCAlarm", DataChangePCAlarmSubscription);
                        // A second group is created on the same items and registered under the
                        // same name "PCAlarm", with ZJGroupAlarm_AsyncWriteComplete attached. If
                        // CreateGroup throws, the subscription above stays assigned while
                        // ZJGroupAlarm does not get this new group.
                        ZJGroupAlarm = MachineSystemSession.CreateGroup(item.Items, "PCAlarm");
                        ZJGroupAlarm.AsyncWriteComplete += ZJGroupAlarm_AsyncWriteComplete;
                    }
                }
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
        }

        /// <summary>
        /// 订阅处理
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangePCAlarmSubscription(Item[] values, object requestHandle)
        {
            try
            {
                // This is the same lock DataChangeAlarmSubscription takes, so the alarm list
                // receives one batch at a time from either source.
                lock (AlarmMsg.AlarmLists.LockRefresh)
                {
                    // Every good item is collected, raised or cleared, so AlarmChange sees alarms
                    // both appear and go away.
                    List<Item> items = new List<Item>();
                    foreach (Item item in values)
                    {
                        if (item.ResultID)
                        {
                            switch (item.ClientHandle)
                            {
                                // Handle 1 also mirrors its value into
                                // SystemState.RemoteDatabaseConnection. It still goes through the
                                // alarm steps below like every other good item.
                                case 1:
                                    SystemState.RemoteDatabaseConnection = (bool)item.Value; break;
                                default:
                                    break;
                            }
                            // The record carries the item's name as group, its language code as
                            // alarm code, and this machine's ID; work order and batch are left
                            // unset here.
                            SysAlarmModel sysAlarmModel = new SysAlarmModel();
                            sysAlarmModel.AlarmGroup = item.Name;
                            sysAlarmModel.AlarmCode = item.LanguageCode;
                            sysAlarmModel.MachineID = MachineAttribute.MachineID;
                            items.Add(item);

                            // Only a true value records a new alarm through AddMachineAlarm; a
                            // false value reaches the alarm list only through AlarmChange.
                            if ((Boolean)item.Value)
                            {
                                AddMachineAlarm(sysAlarmModel);
                            }

                        }
                    }
                    // This handler passes 1000 where the OPC alarm handler passes 100. A batch
                    // with no good items makes no call.
                    if (items.Count>0) AlarmMsg.AlarmChange(1000, items);
                }
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
        }

        /// <summary>
        /// GroupItem异步写入完成
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        private void ZJGroupAlarm_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
           
        }

      


        /// <summary>
        /// 订阅内容
        /// </summary>
        private void InitAlarmSubscription()
        {
            try
            {
                // Without a configured OPC server no alarm subscriptions are made, and
                // OpcuaAlarmScalesSubscription is left as it was.
                if (MachineOpcServer != null)
                {
                    var item = MachineOpcServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (item != null && item.Items != null)
                    {
                        // len is the chunk size: for ZJSubscription every item goes into one
                        // chunk, and for OpcuaSubscription the items are split into chunks of 100.
                        int len = 0;
                        if (MachineOpcServer.CommType == 0 || MachineOpcServer.CommType >= 10)
                        {
                            len = item.Items.Count;
                        }
                        else
                        {
                            len = 100;
                        }
                        List<List<Item>> lists = new List<List<Item>>();
                        int j = len;
                        // Take(j).Skip(i) yields items i to j−1. With 250 items and len 100, this
                        // gives 0–99, 100–199 and 200–249, so three subscriptions. With no items
                        // the loop does not run, even when len is 0, and the array below is empty.
                        for (int i = 0; i < item.Items.Count; i += len)
                        {
                            lists.Add(item.Items.Take(j).Skip(i).ToList());
                            j += len;
                        }

                        // There is one subscription per chunk, all named "Alarm" and all reporting
                        // to DataChangeAlarmSubscription. The array is replaced on each call.
                        OpcuaAlarmScalesSubscription = new IOpcuaSubscription[lists.Count()];
                        for (int i = 0; i < OpcuaAlarmScalesSubscription.Length; i++)
                        {
                            if (MachineOpcServer.CommType == 0 || MachineOpcServer.CommType >= 10)
                            {
                                OpcuaAlarmScalesSubscription[i] = new ZJSubscription(MachineOpcuaSession, lists[i], "Alarm", DataChangeAlarmSubscription);
                            }
                            else
                            {
                                OpcuaAlarmScalesSubscription[i] =
                                new OpcuaSubscription(MachineOpcuaSession, lists[i], "Alarm", DataChangeAlarmSubscription);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
        }

        /// <summary>
        /// 订阅处理
        /// </summary>
        /// <param name="values"></param>
        /// <param name="requestHandle"></param>
        private void DataChangeAlarmSubscription(Item[] values, object requestHandle)
        {
            try
            {
                // This shares the lock with DataChangePCAlarmSubscription so the alarm list is
                // refreshed by one batch at a time.
                lock (AlarmMsg.AlarmLists.LockRefresh)
                {
                    List<Item> items = new List<Item>();
                    foreach (Item AlarmItem in values)
                    {
                        if (AlarmItem.ResultID)
                        {
                            //发送报警
                            SysAlarmModel sysAlarmModel = new SysAlarmModel();
                            sysAlarmModel.AlarmGroup = AlarmItem.Name;
                            sysAlarmModel.AlarmCode = AlarmItem.LanguageCode;
                            sysAlarmModel.MachineID = MachineAttribute.MachineID;
                            // Type "1", "2" and "3" tie the alarm to HostScales[0], [1] and [2].
                            // Any other type updates no scale and leaves the record without work
                            // order data.
                            if (AlarmItem.Type == "1")
                            {
                                // The count and null checks skip the scale when fewer scales exist
                                // than the type refers to.
                                if (HostScales.Count() > 0 && HostScales[0] != null)
                                {
                                    // The scale's alarm state is changed through the application
                                    // dispatcher with BeginInvoke. That update runs later on the
                                    // dispatcher thread and outside the lock, so its errors are
                                    // caught and logged inside the action.
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        try
                                        {
                                            // ServerHandle counts from 1, so handle n sets index
                                            // n−1. With 8 state values, handle 8 sets index 7 and
                                            // handle 9 is skipped. Handle 0 passes this check, and
                                            // the index −1 then throws and is logged.
                                            if (HostScales[0].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                            {
                                                HostScales[0].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
                                        }
                                    }));

                                    // Work order and batch are read from the scale's
                                    // MeasuringSection right away, not on the dispatcher, and are
                                    // attached to the alarm record.
                                    if (HostScales[0].MeasuringSection != null)
                                    {
                                        sysAlarmModel.WorkOrderNo = HostScales[0].MeasuringSection.WorkOrderNo;
                                        sysAlarmModel.Batch = HostScales[0].MeasuringSection.CurrentBatch;
                                    }
                                }
                            }
                            else if (AlarmItem.Type == "2")
                            {
                                if (HostScales.Count() > 1 && HostScales[1] != null)
                                {
                                    // This is the same dispatcher update as for the first scale,
                                    // applied to HostScales[1].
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
                                            Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
                                        }
                                    }));
                                    // The second scale's measuring section supplies the work order
                                    // and batch for the record.
                                    if (HostScales[1].MeasuringSection != null)
                                    {
                                        sysAlarmModel.WorkOrderNo = HostScales[1].MeasuringSection.WorkOrderNo;
                                        sysAlarmModel.Batch = HostScales[1].MeasuringSection.CurrentBatch;
                                    }
                                }
                            }
                            else if (AlarmItem.Type == "3")
                            {
                                if (HostScales.Count() > 2 && HostScales[2] != null)
                                {
                                    // This is the same dispatcher update, applied to
                                    // HostScales[2].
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
                                            Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
                                        }
                                    }));
                                    if (HostScales[2].MeasuringSection != null)
                                    {
                                        sysAlarmModel.WorkOrderNo = HostScales[2].MeasuringSection.WorkOrderNo;
                                        sysAlarmModel.Batch = HostScales[2].MeasuringSection.CurrentBatch;
                                    }
                                }
                            }
                            // Every good item goes into the batch for AlarmChange, whatever its
                            // type, but only a true value records a new alarm.
                            items.Add(AlarmItem);
                            if ((Boolean)AlarmItem.Value)
                            {
                                AddMachineAlarm(sysAlarmModel);
                            }
                        }
                    }

                    // The batch is passed to the alarm list tagged with 100, the counterpart of
                    // the 1000 used for the PC alarm source.
                    if (items.Count>0) AlarmMsg.AlarmChange(100, items);
                }
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }



        }
        #endregion

        #region 加载公式
        /// <summary>
        /// 更新工单的公式
        /// </summary>
        /// <param name="strWorkOrderNO"></param>
        public override bool UpdateFormulaDetail(string strWorkOrderNO)
        {
            try
            {
                // Detail rows are fetched for this work order and this machine.
                DataSet data = dboWorkOrder.GetUpdateFormulaDetail(strWorkOrderNO, MachineAttribute.MachineID);
                // A null result or a result with no tables returns true without changing anything.
                if (data != null && data.Tables.Count > 0)
                {
                    // Only the first table is read.
                    List<FormulaDetailModel> TablesFormulaDetail = chFormulaDetailModel.ConvertToList(data.Tables[0]);

                    //分组 线号，工单号，批次，当前批次
                    var itemGroup = TablesFormulaDetail.GroupBy(lw => new
                    {
                        lw.LineNo,
                        lw.WorkOrderNo,
                        lw.Batch,
                        lw.CurrentBatch
                    });
                    // With zero rows there are no groups, and the method returns true.
                    foreach (var item in itemGroup)
                    {
                        // The lookup uses the strWorkOrderNO argument, not the group key, so every
                        // group is matched against the same work order. If it is missing or has no
                        // scale formulas, the method returns false.
                        WorkOrderModel workOrderModel = listWorkOrders.Where(wo => wo.WorkOrderNo == strWorkOrderNO).FirstOrDefault();
                        if (workOrderModel != null && workOrderModel.ScaleFormulaModels != null)
                        {
                            //根据秤号分组
                            var itemScaleGroup = item.ToList().GroupBy(ft => new { ft.ScaleNo });
                            foreach (var itemScale in itemScaleGroup)
                            {
                                //根据段和间隔时间分组
                                var itemSectionGroup = itemScale.ToList().GroupBy(se => new { se.Section, se.Interval });
                                var CSFormulaModels = workOrderModel.ScaleFormulaModels.Where(sn => (int)sn.ScaleType == itemScale.Key.ScaleNo);
                                foreach (var itemCSValue in CSFormulaModels)
                                {
                                    if (itemCSValue.SectionFormulaModels != null)
                                    {
                                        // Sections are applied in ascending order; OrderBy is
                                        // stable, so groups sharing a section keep their original
                                        // order.
                                        foreach (var itemSection in itemSectionGroup.OrderBy(se => se.Key.Section))
                                        {
                                            // Each section formula with a matching section number
                                            // gets the thresholds from that section's rows.
                                            var sectionFormulaModels = itemCSValue.SectionFormulaModels.Where(ss => ss.Section == itemSection.Key.Section);
                                            foreach (var itemCFSVlue in sectionFormulaModels)
                                            {
                                                if (itemCFSVlue != null && itemCFSVlue.FormulaDetailModels != null)
                                                {
                                                    foreach (var itemDetailModel in itemCFSVlue.FormulaDetailModels)
                                                    {
                                                        //根据段分组
                                                        foreach (var itempItemSection in itemSection.ToList())
                                                        {
                                                            // Rows are matched to details by material number; if
                                                            // several rows share a material, the last one's
                                                            // values remain.
                                                            if (itemDetailModel.MaterialNo == itempItemSection.MaterialNo)
                                                            {
                                                                // Thresholds arrive as offsets below the set value
                                                                // and are stored as absolute values, clamped at 0. A
                                                                // SetValue of 50 and Speed of 5 give 45, while a
                                                                // Speed of 60 gives 0.
                                                                itemDetailModel.Speed = (itempItemSection.SetValue - itempItemSection.Speed) > 0 ? itempItemSection.SetValue - itempItemSection.Speed : 0;
                                                                itemDetailModel.Drop = (itempItemSection.SetValue - itempItemSection.Drop) > 0 ? itempItemSection.SetValue - itempItemSection.Drop : 0;
                                                                itemDetailModel.StopValue = (itempItemSection.SetValue - itempItemSection.StopValue) > 0 ? itempItemSection.SetValue - itempItemSection.StopValue : 0;

                                                                // The upper tolerance adds its offset and is not
                                                                // clamped: 50 + 0.5 gives 50.5. The lower tolerance
                                                                // subtracts and clamps like the others.
                                                                itemDetailModel.OverproofUp = itempItemSection.SetValue + itempItemSection.OverproofUp;
                                                                itemDetailModel.OverproofDown = (itempItemSection.SetValue - itempItemSection.OverproofDown) > 0 ? itempItemSection.SetValue - itempItemSection.OverproofDown : 0;

                                                                // Inch follows the same rule: with SetValue 50 and
                                                                // Inch 2 it becomes 48.
                                                                itemDetailModel.Inch = (itempItemSection.SetValue - itempItemSection.Inch) > 0 ? itempItemSection.SetValue - itempItemSection.Inch : 0;
                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // True is returned when every group found its work order; details that match no
                // row keep their previous values.
                return true;
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
                // On an exception, any details already rewritten keep their new values, and false
                // is returned.
                return false;
            }

        }
        #endregion

        private void ListWorkOrders_OnInsert(object sender, NListEventArgs<WorkOrderModel> e)
        {
        }

        /// <summary>
        /// This handler runs after the work-order list reports that everything was deleted.
        /// </summary>
        private void ListWorkOrders_OnDeleteALL(object sender, EventArgs e)
        {
            try
            {
                // A restart is requested only when the list is actually empty at this point; the
                // refresh below runs in either case.
                if (listWorkOrders.Count == 0)
                {
                    Restart(true);
                }
                // Passing null raises the work-order refresh without naming a particular order.
                OnRefreshWorkOrder(null);
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
        }

        /// <summary>
        /// Clearing the list triggers only a refresh, with no restart, unlike OnDeleteALL.
        /// </summary>
        private void ListWorkOrders_OnClear(object sender, EventArgs e)
        {
            try
            {
                OnRefreshWorkOrder(null);
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
        }

        protected override void OnMixerCallHost(string LineNo)
        {
            try
            {
                // The mixer's call leads to a discharge only when the host scale is in remote
                // mode; in local mode it is just logged.
                if (SystemState.Remote)
                {
                    // arrLog is a field that is reassigned for each message, so every log entry is
                    // written from a fresh list.
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫主磅信号，主磅远端");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Process, "Process");

                    // ButtonDischargeJudge decides for this line number whether any section can
                    // discharge; DischargeRun is started only when it returns true.
                    bool jundge = ButtonDischargeJudge(LineNo, true, true);
                    if (jundge)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add($"可以排料,执行排料");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Process, "Process");

                        DischargeRun();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add($"没有段可以排料");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Process, "Process");
                    }


                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫主磅信号，主磅本地端");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Process, "Process");
                }
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
            }
          
        }

        /// <summary>
        /// 获取当前关联的工单 兼容联邦
        /// </summary>
        public override void GetCurrentWorkOrder(out string WorkOrderNo,out int CurrentBatch)
        {
            // Both out parameters are assigned on every path, including the exception path, so
            // callers always get a value.
            try
            {
                // The first order in production is taken. If listWorkOrders is null, the
                // null-conditional operator skips the whole chain, and the result is an empty
                // string and batch 0.
                var workModel = listWorkOrders?.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (workModel != null)
                {
                    WorkOrderNo = workModel.WorkOrderNo;
                    CurrentBatch = workModel.CurrentBatch;
                }
                else
                {
                    WorkOrderNo = "";
                    CurrentBatch = 0;
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Machine);
                WorkOrderNo = "";
                CurrentBatch = 0;
            }
        }

    }
}

/*
 * Drives the PC side of a machine's signal exchange with a PLC over OPC UA item groups. Call
 * handshakes for A and B move through events: the PLC request triggers ReceiveCompleteON, then
 * ReceiveONComplete runs Call_A or Call_B and waits for the request to drop, then
 * ReceiveCompleteOFF clears the acknowledgment. PC-initiated handshakes (discharge complete, stop,
 * restart) start with DeviceAction(0), and their completion handlers log or set
 * SystemState.ResetComplete. Restart writes the reset points false, and the async write completion
 * picks the stop or restart handshake from the requestHandle it gets back. A 1.5 s polling loop
 * compares SystemState light flags with work-order state and judge results, and writes only the
 * items that differ; AM, Ready and Pause write whole groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using Common;
using ControllerDAL;
using ControllerDAL.DataService.IDataService;
using ControllerDAL.DataService.RuningDataService;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Machines;
using ControllerLib.Business.Model;
using ControllerLib.Business.MTemplate;
using ControllerLib.Business.Report;
using ControllerLib.Business.Report.BadCollectReport;
using ControllerLib.Business.Report.GlueLineReportA;
using ControllerLib.Business.Scales;
using ControllerLib.Business.Scanner;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Exceptions;
using Opc.Ua.Reference.Client.Handshake;
using NetRsDevice.Business.Scanner;
using PCManualScale.NetRsDevice;
using NetModule.Operation;
using Opc.Ua.Reference.Client2.DataService;
using System.Data;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet;
using ControllerLib.Business.Enum.SpecialCraftEnum;
using ICMQTT.DataRequestModelDynamic;
using ControllerLib.Business.Model.DiffFormat;
using static ControllerLib.Business.Enum.WaitingBatchEnum;
using ICMQTT.Weighing.AutoUploadData;
using ControllerDAL.DataService.DeviceIOService;
using ControllerLib.Business.Component.DynamicCalculation;
using ControllerLib.Business.Component.ProportionCondition;
using MonitorJsonFormat;
using Newtonsoft.Json;

namespace ControllerLib.Business.Component
{
    public partial class PCMachine : CustomMachine
    {
        /// <summary>
        /// Runs after the PC acknowledgment for A_Call has been written True. Call_A runs before
        /// GetRequestOFF, so the call work is done while the handshake is still in its ON phase. If
        /// Call_A throws, GetRequestOFF is not reached and the exception is only logged.
        /// </summary>
        private void PLCRequestHandshakeA_Call_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // A fresh ArrayList is made for each message, so each WriteReadmeLog call gets
                // just this entry even though arrLog is a field shared by every handler in the
                // class.
                arrLog = new ArrayList();
                arrLog.Add($"PC ACall信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "ACALL");
                Call_A();
                PLCRequestHandshakeA_Call.GetRequestOFF();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Second phase of the A_Call exchange: the PLC has dropped its request. The PC answers by
        /// clearing its own acknowledgment through ReceiveCompleteOFF, which later raises
        /// ReceiveOFFComplete.
        /// </summary>
        private void PLCRequestHandshakeA_Call_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"获取PLC ACall Requst OFF Complete,开始写入PC ACall OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "ACALL");
                PLCRequestHandshakeA_Call.ReceiveCompleteOFF();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// Last step of the A_Call exchange. It only logs, so the handshake is complete once the PC
        /// acknowledgment is False.
        /// </summary>
        private void PLCRequestHandshakeA_Call_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"PC ACall信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "ACALL");
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// Builds the B_Call request handshake and wires its four phase events. The handshake class
        /// depends on CommType: 0, or 10 and above, selects ZJPLCRepuestHandshake, and any other
        /// value selects PLCRepuestHandshake. For example, CommType 12 gives the ZJ variant and
        /// CommType 3 the other one.
        /// </summary>
        private void InitLoadHandshakeB_Call()
        {
            try
            {
                if (MachineOpcServer.CommType == 0 || MachineOpcServer.CommType >= 10)
                {
                    // The group is looked up by the exact name "B_Call". If no group has that
                    // name, FirstOrDefault yields null and that null is passed to the constructor.
                    PLCRequestHandshakeB_Call = new ZJPLCRepuestHandshake(
                       MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "B_Call").FirstOrDefault());
                }
                else
                {
                    PLCRequestHandshakeB_Call = new PLCRepuestHandshake(
                      MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "B_Call").FirstOrDefault());
                }
                // The handlers are attached right after construction, so each phase of the
                // exchange reaches the matching method below: DeviceActionComplete, then
                // ReceiveONComplete, then RequestOFFComplete, then ReceiveOFFComplete.
                PLCRequestHandshakeB_Call.DeviceActionComplete += PLCRequestHandshakeB_Call_DeviceActionComplete;
                PLCRequestHandshakeB_Call.ReceiveONComplete += PLCRequestHandshakeB_Call_ReceiveONComplete;
                PLCRequestHandshakeB_Call.RequestOFFComplete += PLCRequestHandshakeB_Call_RequestOFFComplete;
                PLCRequestHandshakeB_Call.ReceiveOFFComplete += PLCRequestHandshakeB_Call_ReceiveOFFComplete;
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// First phase of B_Call: the PLC request points are seen ON, as the log text records.
        /// ReceiveCompleteON writes the PC acknowledgment True, and its completion comes back
        /// through ReceiveONComplete.
        /// </summary>
        private void PLCRequestHandshakeB_Call_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"PLC B_Call点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "B_Call");
                arrLog = new ArrayList();
                arrLog.Add($"开始写入PC B_Call TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "B_Call");
                // This write is what moves the handshake forward. If it is skipped,
                // ReceiveONComplete never fires and Call_B does not run.
                PLCRequestHandshakeB_Call.ReceiveCompleteON();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Runs after the PC B_Call acknowledgment is confirmed True. Call_B does the call work
        /// first, and only then does GetRequestOFF start waiting for the PLC to release its
        /// request. An exception in Call_B skips that wait and leaves the handshake in its ON
        /// phase.
        /// </summary>
        private void PLCRequestHandshakeB_Call_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"PC B_Call信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "B_Call");

                Call_B();
                PLCRequestHandshakeB_Call.GetRequestOFF();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// The PLC has released the B_Call request. Clearing the PC acknowledgment closes the
        /// exchange, and the result is reported through ReceiveOFFComplete.
        /// </summary>
        private void PLCRequestHandshakeB_Call_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"获取PLC B_Call Requst OFF Complete,开始写入PC B_Call OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "B_Call");
                PLCRequestHandshakeB_Call.ReceiveCompleteOFF();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }


        /// <summary>
        /// Final B_Call phase. It only logs that the acknowledgment is False, and a new request can
        /// start the cycle again.
        /// </summary>
        private void PLCRequestHandshakeB_Call_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"PC B_Call信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "B_Call");
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Starts the PC-initiated handshake that tells the PLC B-side remote discharge is
        /// complete. The result comes back asynchronously through
        /// PCRequestHandshakeB_DischargeComplete_DeviceActionComplete.
        /// </summary>
        private void B_DischargeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"开始执行远端排料完成交握");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "BCALL");
                PCRequestHandshakeB_DischargeComplete.DeviceAction(0);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// Completion of the B discharge-complete handshake. It only logs and changes no state.
        /// </summary>
        private void PCRequestHandshakeB_DischargeComplete_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"B远端排料完成交握完成");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "BCALL");
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// A-side counterpart of B_DischargeComplete. It uses its own handshake object and logs
        /// under the ACALL category.
        /// </summary>
        private void A_DischargeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"开始执行远端排料完成交握");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "ACALL");
                PCRequestHandshakeA_DischargeComplete.DeviceAction(0);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// Completion of the A discharge-complete handshake. Like the B side, it only records the
        /// log entry.
        /// </summary>
        private void PCRequestHandshakeA_DischargeComplete_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"A远端排料完成交握完成");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "ACALL");
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        private void RemoteSectionDischargeComplete()
        {
            try
            {
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Starts the metering-stop handshake. It is reached from OpcGroupReset_AsyncWriteComplete
        /// when Restart was called with Stop set to true and the reset write succeeded.
        /// </summary>
        private void SystemStop()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"执行计量停止交握");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                PCRequestHandshakeStop.DeviceAction(0);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// End of the stop path: ResetComplete goes back to true here, after Restart cleared it.
        /// Until this handler runs, SystemState shows the reset as still in progress.
        /// </summary>
        private void PCRequestHandshakeStop_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add($"计量停止交握完成");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                SystemState.ResetComplete = true;
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// 重启机台系统
        /// </summary>
        public override void Restart(bool Stop = false)
        {
            try
            {
                // Both flags are cleared first. ResetComplete stays false until either the stop or
                // the restart handshake completion handler sets it again.
                SystemState.Loading = false;
                SystemState.ResetComplete = false;
                // Removing every work order also means the next WriteLight cycle takes the
                // ClearLight branch and turns the indicator lights off.
                listWorkOrders.Clear();
                CurrentWorkOrder.Dispose();
                // Each scale is disposed in turn. A null array is skipped as a whole, and null
                // entries inside it are skipped one by one.
                if (HostScales != null)
                {
                    for (int i = 0; i < HostScales.Count(); i++)
                    {
                        if (HostScales[i] != null)
                        {
                            HostScales[i].Dispose();
                        }
                    }
                }
                OnScaleMetering();
                List<Item> listItem = new List<Item>();
                // The stop mode resets only items whose Type is "1", while a full restart resets
                // every item in the reset group. For example, with items typed "1", "2", "1", a
                // stop writes two items and a restart writes three, all with the value false.
                if (Stop)
                {
                    foreach (Item v in OpcGroupReset.Items)
                    {
                        if (v.Type == "1")
                        {
                            listItem.Add(new Item()
                            {
                                ClientHandle = v.ClientHandle,
                                NodeId = v.NodeId,
                                Value = false
                            });
                        }
                    }
                }
                else
                {
                    foreach (Item v in OpcGroupReset.Items)
                    {
                        listItem.Add(new Item()
                        {
                            ClientHandle = v.ClientHandle,
                            NodeId = v.NodeId,
                            Value = false
                        });
                    }
                }
                // The request handle carries the mode through the async write: 1 for stop and 0
                // for restart. OpcGroupReset_AsyncWriteComplete casts it back to int to choose the
                // next handshake.
                OpcGroupReset.AsyncWrite(listItem.ToArray(), Stop ? 1 : 0);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Decides what follows the reset write. On success it branches to SystemStop or to the
        /// restart handshake. On any failed item it runs Restart again in the same mode.
        /// </summary>
        private void OpcGroupReset_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // This unboxing expects the int that Restart passed as the handle. Any other
                // handle type throws here and is only logged.
                int reset = (int)requestHandle;
                // The write counts as successful only when no item reports ResultID false. A
                // single failed item sends the whole group down the failure branch.
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    //complete
                    arrLog = new ArrayList();
                    arrLog.Add($"PC 点位复归成功");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                    if (reset == 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add($"执行计量停止交握");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                        SystemStop();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add($"执行计量复位交握");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                        // For a full restart, the work-order state update happens before the
                        // restart handshake starts. ResetComplete is set later in
                        // PCRequestHandshakeRestart_DeviceActionComplete.
                        OnUpdateWorkOrderState("", 1);
                        PCRequestHandshakeRestart.DeviceAction(0);
                    }
                }
                else
                {
                    //restart
                    arrLog = new ArrayList();
                    arrLog.Add($"PC 点位复归失败");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                    // On failure the whole Restart runs again, clearing work orders, disposing
                    // scales and rewriting the group. This repeats on every failed write, with no
                    // retry count.
                    Restart(reset == 1);
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// End of the full-restart path. Setting ResetComplete true matches what the stop path does
        /// in PCRequestHandshakeStop_DeviceActionComplete.
        /// </summary>
        private void PCRequestHandshakeRestart_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                SystemState.ResetComplete = true;
                arrLog = new ArrayList();
                arrLog.Add($"复位交握完成");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Light-refresh loop. It never returns normally, so calling it blocks the caller
        /// indefinitely. Each pass builds only the light items whose state must change and writes
        /// them in one batch.
        /// </summary>
        private void WriteLight()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        {
                            List<Item> listItem = new List<Item>();
                            // With work orders present, the number of configured lines picks the
                            // light logic. With no work orders, ClearLight turns every light off.
                            // If Lines is null or empty, no branch runs and nothing is written.
                            if (listWorkOrders.Count > 0)
                            {
                                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                                {
                                    listItem = DoubleLight();
                                }
                                else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                                {
                                    listItem = SingleLight();
                                }
                            }
                            else
                            {
                                listItem = ClearLight();
                            }
                            // An empty list means every light already matches, so no OPC write is
                            // issued that cycle.
                            if (listItem.Count > 0)
                            {
                                OpcGroupLight.AsyncWrite(listItem.ToArray(), 0);
                            }
                            // The database connection check shares this 1.5 s cycle, so it runs
                            // once per light refresh.
                            TestDBConn();
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures in one cycle are logged here and the loop goes on to Sleep and
                        // the next pass.
                        Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
                    }
                    // Sets the refresh period: at most one light write and one connection test
                    // every 1500 ms.
                    Thread.Sleep(1500);
                }
            }
            catch (Exception i)
            {
                // Only exceptions raised outside the inner try, such as from Thread.Sleep, land
                // here. They end the loop for good.
                Log.GetIns().WriteErrorLog(i, Log.LogType.Error);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Two-line light logic keyed by ClientHandle. 1/2 are call lights, 3/4 metering, 5/6
        /// ready, 7/8 discharge and 9 the active line number, with Lines[0] as the A side and
        /// Lines[1] as the B side. An item is added only when its SystemState flag differs from the
        /// wanted value.
        /// </summary>
        private List<Item> DoubleLight()
        {
            List<Item> listItem = new List<Item>();
            try
            {
                foreach (Item v in OpcGroupLight.Items)
                {
                    switch (v.ClientHandle)
                    {
                        case 3:
                            {
                                // The A metering light follows MeteringJudge only while some work
                                // order on Lines[0] is InProduction. Otherwise it is just forced
                                // off.
                                var WorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0] && wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                                if (WorkOrder != null)
                                {
                                    // Writing the negated flag equals writing the judge result,
                                    // because the two are known to differ. For example, flag false
                                    // and MeteringJudge true gives true, and flag true and judge
                                    // false gives false.
                                    if (SystemState.AMeteringlLight != MeteringJudge())
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = !SystemState.AMeteringlLight
                                        });
                                    }
                                }
                                else
                                {
                                    //清除
                                    if (SystemState.AMeteringlLight)
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = false
                                        });
                                    }
                                }
                            }
                            break;
                        case 4:
                            {
                                // Same rule as handle 3, but for Lines[1] and the B metering flag.
                                var WorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1] && wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                                if (WorkOrder != null)
                                {
                                    if (SystemState.BMeteringlLight != MeteringJudge())
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = !SystemState.BMeteringlLight
                                        });
                                    }
                                }
                                else
                                {
                                    //清除
                                    if (SystemState.BMeteringlLight)
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = false
                                        });
                                    }
                                }
                            }
                            break;
                        case 5:
                            {
                                // Ready lights do not check work-order state. They follow
                                // ButtonDischargeJudge for their line, called with both extra
                                // arguments false.
                                if (SystemState.AReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[0], false, false))
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = !SystemState.AReadyLight
                                    });
                                }
                            }
                            break;
                        case 6:
                            {
                                if (SystemState.BReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[1], false, false))
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = !SystemState.BReadyLight
                                    });
                                }
                            }
                            break;
                        case 7:
                            {
                                // Discharge lights follow DischargingJudge for their line, again
                                // without any work-order condition.
                                if (SystemState.ADischargeLight != DischargingJudge(MachineAttribute.Lines[0]))
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = !SystemState.ADischargeLight
                                    });
                                }
                            }
                            break;
                        case 8:
                            {
                                if (SystemState.BDischargeLight != DischargingJudge(MachineAttribute.Lines[1]))
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = !SystemState.BDischargeLight
                                    });
                                }
                            }
                            break;
                        case 9:
                            {
                                // The line code is 1 when the first InProduction work order is on
                                // line "A", 2 for any other LineNo, and 0 when none is in
                                // production. For example, a single in-production order on "B"
                                // gives 2.
                                short Line = 0;
                                var WorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                                if (WorkOrder != null)
                                {
                                    Line = (short)(WorkOrder.LineNo == "A" ? 1 : 2);
                                }
                                else
                                {
                                    Line = 0;
                                }
                                // The code is written as a short, and only when it differs from
                                // SystemState.LineNo.
                                if (SystemState.LineNo != Line)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = Line
                                    });
                                }
                            }
                            break;
                        case 1:
                            {
                                // Call lights look at the first work order on the line in any
                                // production state. Only that order's Call flag decides the light,
                                // even if a later order on the same line is calling.
                                var WorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                                if (WorkOrder != null && WorkOrder.Call)
                                {
                                    // The light is turned on only when it is off, so a light that
                                    // is already on causes no repeated write.
                                    if (!SystemState.ACallLight)
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = !SystemState.ACallLight
                                        });
                                    }
                                }
                                else
                                {
                                    //清除
                                    if (SystemState.ACallLight)
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = false
                                        });
                                    }
                                }
                            }
                            break;
                        case 2:
                            {
                                // B-side counterpart of handle 1, using Lines[1] and BCallLight.
                                var WorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1]).FirstOrDefault();
                                if (WorkOrder != null && WorkOrder.Call)
                                {
                                    if (!SystemState.BCallLight)
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = !SystemState.BCallLight
                                        });
                                    }
                                }
                                else
                                {
                                    //清除
                                    if (SystemState.BCallLight)
                                    {
                                        listItem.Add(new Item()
                                        {
                                            ClientHandle = v.ClientHandle,
                                            NodeId = v.NodeId,
                                            Value = false
                                        });
                                    }
                                }
                            }
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
            // listItem lives outside the try, so on an exception the items added before it are
            // still returned and written.
            return listItem;
        }

        /// <summary>
        /// Single-line light logic. The A ready, metering and discharge lights follow their judges,
        /// and both call lights plus the B lights are forced off. Handle 9 has no case here, so the
        /// line-number item is not written in this mode.
        /// </summary>
        private List<Item> SingleLight()
        {
            List<Item> listItem = new List<Item>();
            try
            {
                foreach (Item v in OpcGroupLight.Items)
                {
                    switch (v.ClientHandle)
                    {
                        case 3:
                            {
                                // Unlike DoubleLight, the metering light follows MeteringJudge
                                // even when no work order is InProduction.
                                if (SystemState.AMeteringlLight != MeteringJudge())
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = !SystemState.AMeteringlLight
                                    });
                                }
                            }
                            break;
                        case 5:
                            {
                                if (SystemState.AReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[0], false, false))
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = !SystemState.AReadyLight
                                    });
                                }
                            }
                            break;
                        case 7:
                            {
                                if (SystemState.ADischargeLight != DischargingJudge(MachineAttribute.Lines[0]))
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = !SystemState.ADischargeLight
                                    });
                                }
                            }
                            break;
                        case 1:
                            {
                                // Both call lights are only ever cleared in this mode, whatever
                                // the work orders' Call flags are.
                                if (SystemState.ACallLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 2:
                            {
                                if (SystemState.BCallLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        // The B-side metering, ready and discharge lights (handles 4, 6, 8) are
                        // only turned off in single-line mode.
                        case 4:
                            {
                                if (SystemState.BMeteringlLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 6:
                            {
                                if (SystemState.BReadyLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 8:
                            {
                                if (SystemState.BDischargeLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
            return listItem;
        }

        /// <summary>
        /// Turns everything off when there are no work orders. Handles 1–8 are written false only
        /// where the flag is currently on, and handle 9 is reset to 0.
        /// </summary>
        private List<Item> ClearLight()
        {
            List<Item> listItem = new List<Item>();
            try
            {
                foreach (Item v in OpcGroupLight.Items)
                {
                    switch (v.ClientHandle)
                    {
                        case 1:
                            {
                                if (SystemState.ACallLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 2:
                            {

                                if (SystemState.BCallLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 3:
                            {
                                if (SystemState.AMeteringlLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 4:
                            {

                                if (SystemState.BMeteringlLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 5:
                            {

                                if (SystemState.AReadyLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 6:
                            {

                                if (SystemState.BReadyLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 7:
                            {

                                if (SystemState.ADischargeLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 8:
                            {

                                if (SystemState.BDischargeLight)
                                {
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = false
                                    });
                                }
                            }
                            break;
                        case 9:
                            {
                                if (SystemState.LineNo != 0)
                                {
                                    // A short 0 keeps the same value type that DoubleLight writes
                                    // for the line-number item.
                                    short Line = 0;
                                    listItem.Add(new Item()
                                    {
                                        ClientHandle = v.ClientHandle,
                                        NodeId = v.NodeId,
                                        Value = Line
                                    });
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
            return listItem;
        }

        private void OpcGroupLight_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {

        }

        /// <summary>
        /// Writes the auto/manual pair from the current SystemState.Auto. Handle 1 gets the
        /// negation and handle 2 the value, so with Auto true, handle 1 gets false and handle 2
        /// gets true.
        /// </summary>
        public override void AM()
        {
            try
            {
                bool Value = SystemState.Auto;
                foreach (Item v in OpcGroupAM.Items)
                {
                    if (v.ClientHandle == 1)
                    {
                        // Values are set on the group's own Item objects, so they stay on those
                        // items after the write.
                        v.Value = !Value;
                    }
                    else if (v.ClientHandle == 2)
                    {
                        v.Value = Value;
                    }
                }
                // The whole group is written with handle 0, and the completion handler takes no
                // further action.
                OpcGroupAM.AsyncWrite(OpcGroupAM.Items.ToArray(), 0);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        private void OpcGroupAM_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {

            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Sets every ready item to the same value and writes the group.
        /// </summary>
        private void Ready(bool Value)
        {
            try
            {
                OpcGroupReady.Items.ForEach(v => v.Value = Value);
                // The boolean itself is passed as the request handle so the completion handler can
                // retry with that exact value.
                OpcGroupReady.AsyncWrite(OpcGroupReady.Items.ToArray(), Value);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        private void OpcGroupReady_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // Unboxes the handle that Ready supplied, which gives the value to rewrite if the
                // write failed.
                bool Value = (bool)requestHandle;
                // Success needs every item to report ResultID true. One failed item triggers a
                // rewrite of the whole group.
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    //complete
                    arrLog = new ArrayList();
                    arrLog.Add($"Ready写入成功 ");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                }
                else
                {
                    //restart
                    arrLog = new ArrayList();
                    arrLog.Add($"PC 写入Ready失败,重写");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Info, "Station");
                    // Retrying calls Ready again with the same value. This repeats on each failed
                    // completion, with no retry limit.
                    Ready(Value);
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }

        /// <summary>
        /// Writes the same pause value to every item in the group with handle 0. No completion
        /// handler for this group appears here, so results are not checked in this code.
        /// </summary>
        public override void Pause(bool Value)
        {
            try
            {
                OpcGroupPause.Items.ForEach(v => v.Value = Value);
                OpcGroupPause.AsyncWrite(OpcGroupPause.Items.ToArray(), 0);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);

            }
        }
    }
}

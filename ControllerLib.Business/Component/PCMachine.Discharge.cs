/*
 * Drives the discharge and batch cycle of the work order that is in production, and answers the
 * button, metering and PLC call checks around it. The completion judge looks at the first section
 * that is discharging. Once every scale in that section has reported discharge, it closes the
 * section and hands over to the all-section check. That check either resets all sections and moves
 * to the next batch, or ends the work order, and then restarts weighing through WeighRun. The
 * work-order list and the arrLog field are shared by all these methods, and the two judges each
 * hold their own lock; the completion judge takes its lock first and the all-section lock second.
 */
using Common;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerModel;
using Newtonsoft.Json;
using ICMQTT;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Opc.Ua.Reference.Client.Device;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Handshake;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 矩阵机
    /// </summary>
    public partial class PCMachine : CustomMachine
    {
        /// <summary>
        /// 主机磅称段排料完成判断
        /// </summary>
        private void HostScaleSectionDischargeCompleteJudge()
        {
            // Changes are made only to the first work order whose state is InProduction; if there
            // is none, or it has no sections, the method only returns. Any exception is caught and
            // logged, so a failure in a called method ends this pass without rethrowing.
            try
            {
                lock (lockScaleSectionDischargeCompleteJudge)
                {
                    WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                    if (workOrderModel != null && workOrderModel.SectionDischarges != null)
                    {
                        // arrLog is a shared field that is replaced with a new list for each group
                        // of log lines, then written as one entry to the Station log.
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("所有排料段状态_Start"));
                        // Logs a snapshot of every section before judging. The scale types, ready
                        // flags and discharge flags are each joined with commas in the same scale
                        // order, so the nth value of each line belongs to the same scale.
                        foreach (SectionDischargeModel sectionDischarge in workOrderModel.SectionDischarges)
                        {
                            arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch, sectionDischarge.Section));
                            arrLog.Add(string.Format("段排料状态{0}", sectionDischarge.SectionDischargeStatus.ToString()));
                            arrLog.Add(string.Format("磅秤{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                            arrLog.Add(string.Format("备妥{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.KeepReady))));
                            arrLog.Add(string.Format("排料{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.DischargeComplete))));

                        }
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                        // Only the first section in Discharging state is judged; sections in any
                        // other state are left as they are.
                        SectionDischargeModel sectionDischargeModel = workOrderModel.SectionDischarges.Where(sw => sw.SectionDischargeStatus == SectionDischargeEnum.Discharging).FirstOrDefault();
                        if (sectionDischargeModel != null && sectionDischargeModel.ScaleDischarges != null)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add(string.Format("段排料完成判断"));
                            arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", sectionDischargeModel.WorkOrderNo, sectionDischargeModel.CurrentBatch, sectionDischargeModel.Section));
                            arrLog.Add(string.Format("段排料状态{0}", sectionDischargeModel.SectionDischargeStatus.ToString()));
                            arrLog.Add(string.Format("磅秤{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                            arrLog.Add(string.Format("备妥{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.KeepReady))));
                            arrLog.Add(string.Format("排料{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.DischargeComplete))));
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                            // The section completes when no scale still has DischargeComplete
                            // false. For example, flags true,false give a count of 1 and nothing
                            // happens; once the second scale reports true the count is 0. An empty
                            // ScaleDischarges list also counts 0 and completes at once.
                            if (sectionDischargeModel.ScaleDischarges.Count(kr => kr.DischargeComplete == false) == 0)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("修改为排料完成"));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                                // The scale flags are cleared after the section is closed, so the
                                // same section starts from false when the next batch sets it back
                                // to waiting. Clearing RemoteCall here is the only place in this
                                // file where that flag is turned off.
                                sectionDischargeModel.SectionDischargeStatus = SectionDischargeEnum.Complete;
                                sectionDischargeModel.RemoteCall = false;
                                foreach (ScaleDischargeModel scaleDischarge in sectionDischargeModel.ScaleDischarges)
                                {
                                    scaleDischarge.DischargeComplete = false;
                                }
                                // The order matters: ready judgement first, then the all-section
                                // check, which may move to the next batch or end the order, and
                                // last the line's remote discharge signal, which is written even
                                // if the order was ended just before.
                                HostScaleReadyJudge();
                                HostScaleALLSectionDischargeComplete(workOrderModel);
                                RemoteDischargeJudge(workOrderModel);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 远程排料信号写入
        /// </summary>
        /// <param name="workOrderModel"></param>
        private void RemoteDischargeJudge(WorkOrderModel workOrderModel)
        {
            try
            {
                // Matches the work order's line to a signal. With one configured line, only a
                // match on Lines[0] writes the A signal. With two or more lines, Lines[0] gives A
                // and Lines[1] gives B. Any other line, or a null Lines, writes nothing.
                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                {
                    if (workOrderModel.LineNo == MachineAttribute.Lines[0])
                    {
                        A_DischargeComplete();

                    }
                }
                else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                {
                    if (workOrderModel.LineNo == MachineAttribute.Lines[0])
                    {
                        A_DischargeComplete();

                    }
                    else if (workOrderModel.LineNo == MachineAttribute.Lines[1])
                    {
                        B_DischargeComplete();

                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }


        /// <summary>
        /// 一盘磅称中一种物料称量完成
        /// </summary>
        private void HostScaleALLSectionDischargeComplete(WorkOrderModel workOrderModel)
        {
            try
            {
                // Runs under its own lock and is called from inside the completion judge's lock.
                lock(lockScaleALLSectionDischargeComplete)
                {
                    // Goes on only when no section is waiting or discharging. While any section is
                    // still in either state, this call leaves everything unchanged.
                    if (workOrderModel.SectionDischarges.Count(kr => kr.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge || kr.SectionDischargeStatus == SectionDischargeEnum.Discharging) == 0)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("排料完成：{0}，当前批次：{1}，目标批次{2}", workOrderModel.WorkOrderNo, workOrderModel.CurrentBatch, workOrderModel.TargetBatch));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                        #region 重置call完成信号
                        // With more than one line, the finished order drops its call flag and goes
                        // back to WaitProduction, and the current work order view is disposed and
                        // refreshed with null. This frees the machine for the called order picked
                        // at the end of this method.
                        if (MachineAttribute.Lines.Count() > 1)
                        {
                            workOrderModel.Call = false;
                            workOrderModel.WorkOrderProductionEnum = WorkOrderProductionEnum.WaitProduction;
                            CurrentWorkOrder.Dispose();
                            OnRefreshWorkOrder(null);
                        }
                        #endregion

                        // Example: CurrentBatch 2 and TargetBatch 5 resets every section and moves
                        // on to batch 3. CurrentBatch 5 and TargetBatch 5 goes to the branch that
                        // ends the order.
                        if (workOrderModel.CurrentBatch < workOrderModel.TargetBatch)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add(string.Format("初始化所有排料段为等待排料"));
                            foreach (SectionDischargeModel sectionDischarge in workOrderModel.SectionDischarges)
                            {
                                // Every section goes back to waiting and all its scale discharge
                                // flags are cleared. The section log lines still show the old
                                // batch number, because the increment comes after them.
                                sectionDischarge.SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge;
                                foreach (ScaleDischargeModel scaleDischargeModel in sectionDischarge.ScaleDischarges)
                                {
                                    scaleDischargeModel.DischargeComplete = false;
                                }
                                arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", workOrderModel.WorkOrderNo, workOrderModel.CurrentBatch, sectionDischarge.Section));
                                arrLog.Add(string.Format("段排料状态{0}", sectionDischarge.SectionDischargeStatus.ToString()));
                                arrLog.Add(string.Format("磅秤{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                                arrLog.Add(string.Format("备妥{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.KeepReady))));
                                arrLog.Add(string.Format("排料{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.DischargeComplete))));
                            }
                            workOrderModel.CurrentBatch = workOrderModel.CurrentBatch + 1;
                            arrLog.Add(string.Format("工单号{0},下一个批次{1}", workOrderModel.WorkOrderNo, workOrderModel.CurrentBatch));
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                            if (MachineAttribute.Lines.Count() > 1)
                            {
                                // With several lines, each section formula of a non-zero scale
                                // type takes Batch and CurrentBatch from its scale formula and is
                                // set to WaitingMeasuring. These are the values the scale formula
                                // holds now; WeighRun later sets them from the order. Weighing is
                                // not started here; the call-driven block at the end starts it.
                                foreach (ScaleFormulaModel scaleFormula in workOrderModel.ScaleFormulaModels.Where(st => st.ScaleType != 0))
                                {
                                    if (scaleFormula.SectionFormulaModels != null)
                                    {
                                        foreach (SectionFormulaModel sf in scaleFormula.SectionFormulaModels)
                                        {
                                            sf.Batch = scaleFormula.Batch;
                                            sf.CurrentBatch = scaleFormula.CurrentBatch;
                                            sf.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With a single line, the batch formula is refreshed first. Only
                                // when continuous batching is off are the section formulas reset
                                // and weighing restarted here. When it is on, neither step happens
                                // in this method.
                                RefreshCurrentBatchFormula();
                                if (!MachineAttribute.IsContinuousBatch)
                                {
                                    foreach (ScaleFormulaModel scaleFormulaModel in workOrderModel.ScaleFormulaModels.Where(st => st.ScaleType != 0))
                                    {
                                        if (scaleFormulaModel.SectionFormulaModels != null)
                                        {
                                            foreach (SectionFormulaModel sf in scaleFormulaModel.SectionFormulaModels)
                                            {
                                                sf.Batch = scaleFormulaModel.Batch;
                                                sf.CurrentBatch = scaleFormulaModel.CurrentBatch;
                                                sf.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                                            }
                                        }
                                    }
                                    WeighRun();
                                }
                            }
                            
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add(string.Format("{0}计量结束", workOrderModel.WorkOrderNo));
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                            // Ending the order clears the formula details of the current work
                            // order before the state is reported.
                            CurrentWorkOrder.FormulaDetailModels.Clear();
                            if (workOrderModel.CurrentBatch >= workOrderModel.TargetBatch)
                            {
                                // The state code is 1 when TargetBatch is below the order's Batch,
                                // otherwise 3. For example, Batch 10 with TargetBatch 6 reports 1,
                                // and TargetBatch 10 reports 3.
                                OnUpdateWorkOrderState(workOrderModel.WorkOrderNo, workOrderModel.TargetBatch < workOrderModel.Batch ? 1 : 3); //成品工单完成
                            }
                            // WorkOrderEnd removes the order from the list, so later lookups by
                            // state or line no longer find it.
                            WorkOrderEnd(true, workOrderModel.WorkOrderNo);
                        }
                        if (MachineAttribute.Lines.Count() > 1)
                        {
                            #region 等待清空呼叫点启动下一盘

                            // With several lines, the first order that has its call flag set
                            // becomes InProduction, and its batch formula is refreshed and
                            // weighed. The order just finished had its flag cleared above, so it
                            // is not picked again here.
                            WorkOrderModel workOrder = listWorkOrders.Where(wc => wc.Call).FirstOrDefault();
                            if (workOrder != null)
                            {
                                workOrder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                RefreshCurrentBatchFormula();
                                WeighRun();
                            }
                            #endregion
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }




        /// <summary>
        /// 按钮调用排料判断
        /// </summary>
        /// <param name="LineNo"></param>
        /// <returns></returns>
        protected bool ButtonDischargeJudge(string LineNo, bool IsDischarge = true, bool RemoteCall = false)
        {

            try
            {
                // Returns false when no order is found for the line, when the order is not
                // InProduction, or when it has no sections. The lookup takes the first order with
                // this line number whatever its state. So if that first match is not in
                // production, the result is false even when a later order on the same line is.
                bool isRequestAll = false;
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.LineNo == LineNo).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction && workOrderModel.SectionDischarges != null)
                {
                    // In discharge mode, a section already discharging blocks any new request, so
                    // only one section per order discharges at a time.
                    if (IsDischarge)
                    {
                        if (workOrderModel.SectionDischarges.Count(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging) > 0)
                        {
                            return false;

                        }
                        // Only the first waiting section is considered. Readiness means no scale
                        // with KeepReady false, so an empty scale list counts as ready.
                        SectionDischargeModel sectionDischargeModel = workOrderModel.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                        if (sectionDischargeModel != null && sectionDischargeModel.ScaleDischarges != null)
                        {
                            if (sectionDischargeModel.ScaleDischarges.Count(kr => kr.KeepReady == false) == 0)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("执行备妥判断"));
                                arrLog.Add(string.Format("工单号{0},批次{1}，段{2}备妥", sectionDischargeModel.WorkOrderNo, sectionDischargeModel.CurrentBatch, sectionDischargeModel.Section));
                                arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.ScaleType.ToString() + sn.KeepReady.ToString()))));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                                // The result comes from HostReadyDischargeJudge and gets the
                                // section's stored RemoteCall before this call's flag is saved
                                // below.
                                isRequestAll = HostReadyDischargeJudge(sectionDischargeModel.RemoteCall, RemoteCall);
                            }
                            // A remote request is stored on the section even when not every scale
                            // is ready yet. This only ever sets the flag to true; the completion
                            // judge clears it.
                            if (RemoteCall)
                            {
                                sectionDischargeModel.RemoteCall = RemoteCall;
                            }

                        }
                        else
                        {
                            isRequestAll = false;
                        }
                    }
                    else
                    {
                        // In check-only mode, the method returns whether the first waiting section
                        // has every scale ready, and changes no state and starts no discharge.
                        SectionDischargeModel sectionDischargeModel = workOrderModel.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                        if (sectionDischargeModel != null && sectionDischargeModel.ScaleDischarges != null)
                        {
                            if (sectionDischargeModel.ScaleDischarges.Count(kr => kr.KeepReady == false) == 0)
                            {
                                isRequestAll = true;

                            }
                        }
                        else
                        {
                            isRequestAll = false;
                        }


                    }

                }
                else
                {
                    isRequestAll = false;
                }

                return isRequestAll;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                return false;
            }


        }



        /// <summary>
        /// 计量判断
        /// </summary>
        /// <returns></returns>
        private bool MeteringJudge()
        {
            try
            {
                bool MeteringStatus = false;
                if (HostScales != null)
                {

                    // Counts non-null host scales that have at least one conduit state value of
                    // true. Any such scale makes the result true. A null or empty HostScales gives
                    // false.
                    int count = HostScales.Count(se => se != null && se.ConduitStateValues.Any(v => v.Value == true));
                    if (count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return MeteringStatus;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                return false;
            }
        }




        /// <summary>
        /// 排料中称体判断
        /// </summary>
        /// <returns></returns>
        private bool DischargingJudge(string LineNo)
        {
            try
            {
                bool isRequestAll = false;
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.LineNo == LineNo).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction && workOrderModel.SectionDischarges != null)
                {

                    // True only when the line's first order is InProduction and at least one of
                    // its sections is Discharging; every other case gives false.
                    int Count = workOrderModel.SectionDischarges.Count(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging);
                    if (Count > 0)
                    {
                        isRequestAll = true;
                    }
                    else
                    {
                        isRequestAll = false;
                    }
                }
                else
                {
                    isRequestAll = false;
                }
                return isRequestAll;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                return false;
            }
        }



        /// <summary>
        /// 所有称量
        /// </summary>
        private void WeighRun()
        {
            try
            {
                // Uses the first InProduction order. Each scale formula with a ScaleType above
                // zero takes the order's CurrentBatch, and the order's TargetBatch as its Batch.
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.ScaleFormulaModels != null)
                {
                    foreach (ScaleFormulaModel ItemScaleFormula in workOrderModel.ScaleFormulaModels.Where(s => s.ScaleType > 0))
                    {

                        ItemScaleFormula.CurrentBatch = workOrderModel.CurrentBatch;
                        ItemScaleFormula.Batch = workOrderModel.TargetBatch;
                        // The host scale is matched by scale type. A formula with no matching
                        // scale only gets its batch numbers updated, and each match starts
                        // measurement with the argument 1.
                        ScaleEx hostScale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ItemScaleFormula.ScaleType).FirstOrDefault();
                        if (hostScale != null)
                        {
                            hostScale.MeasurementStart(1);
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }

        }

        /// <summary>
        /// 工单结束
        /// </summary>
        /// <param name="HostScale"></param>
        /// <param name="WorkOrderNo"></param>
        public override void WorkOrderEnd(bool HostScale, string WorkOrderNo)
        {
            try
            {
                // Every order with this number is removed, including duplicates. The batch-change
                // notice is then sent with an empty number, 0 and true.
                arrLog = new ArrayList();
                arrLog.Add(string.Format("{0},计量结束移除计量队列", WorkOrderNo));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                OnWorkOrderBatchChange("", 0, true);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }



        }

        /// <summary>
        /// 系统启动
        /// </summary>
        public override void SystemStart()
        {
            // Loads work orders for the configured lines and calls Ready(true) only if loading
            // succeeds. On failure the Loading flag is cleared so the system does not stay in the
            // loading state.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("执行系统启动前"));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");



                arrLog = new ArrayList();
                arrLog.Add(string.Format("执行系统启动"));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                if (GetWorkOrder(MachineAttribute.Lines, true))
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("Ready方法执行前"));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                    Ready(true);
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("Ready方法执行后"));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");


                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("系统启动失败"));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "Station");
                    SystemState.Loading = false;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }


        /// <summary>
        /// Builds the A_Call handshake over the machine's OPC UA session. A CommType of 0 or 10 and
        /// above uses ZJPLCRepuestHandshake; any other value uses PLCRepuestHandshake. Both are
        /// bound to the server group named A_Call, or to null if there is no such group. The four
        /// handshake events are then wired to this class's handlers, so this must run before the
        /// PLC call handshake is used.
        /// </summary>
        private void InitLoadHandshakeACALL()
        {
            try
            {

                if (MachineOpcServer.CommType == 0 || MachineOpcServer.CommType >= 10)
                {
                    PLCRequestHandshakeA_Call = new ZJPLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "A_Call").FirstOrDefault());
                }
                else
                {
                    PLCRequestHandshakeA_Call = new PLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "A_Call").FirstOrDefault());

                }
                PLCRequestHandshakeA_Call.DeviceActionComplete += PLCRequestHandshakeA_Call_DeviceActionComplete;
                PLCRequestHandshakeA_Call.ReceiveONComplete += PLCRequestHandshakeA_Call_ReceiveONComplete;
                PLCRequestHandshakeA_Call.RequestOFFComplete += PLCRequestHandshakeA_Call_RequestOFFComplete;
                PLCRequestHandshakeA_Call.ReceiveOFFComplete += PLCRequestHandshakeA_Call_ReceiveOFFComplete;
            }

            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Handles the handshake's device-action event by logging to the ACALL log and then calling
        /// ReceiveCompleteON on the same handshake object, which answers the PLC's A_Call request
        /// from the PC side. Exceptions are logged and not rethrown.
        /// </summary>
        private void PLCRequestHandshakeA_Call_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC ACall点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "ACALL");
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC ACall TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.INFO, "ACALL");
                PLCRequestHandshakeA_Call.ReceiveCompleteON();


            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
    }
}

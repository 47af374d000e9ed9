/*
 * Runs the metering side of the machine for the work orders in listWorkOrders. Two call signals
 * each decide what to do for one line. When a queued order is found and no order is in production,
 * the signal starts weighing that order. When the line's order is already in production, the
 * signal starts a discharge instead. DischargeRun starts each scale of the first waiting discharge
 * section on its own background worker. HostScaleReadyJudge records batch completion once all of a
 * section's scales report ready, then issues the host discharge. Every step finds its order by
 * looking for the one marked InProduction, so an order must be marked InProduction before
 * RefreshCurrentBatchFormula, DischargeRun or the ready judge can act on it.
 */
using Common;
using CommonControl;
using ControllerLib.Business.Constant;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using NetModule.Operation;
using NetRsDevice;
using PCManualScale;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Data;

namespace ControllerLib.Business.Component
{
    public partial class PCMachine : CustomMachine
    {
        #region 计量磅秤
        /// <summary>
        /// Copies the header fields of the in-production order into CurrentWorkOrder, then pushes
        /// the schedule update and the refresh event.
        /// </summary>
        protected void RefreshCurrentBatchFormula()
        {
            try
            {
                // Takes the first order marked InProduction; the rest of this file keeps at most
                // one order in that state, so in practice this is the only one.
                WorkOrderModel currentWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                // Copies only when the order has at least one scale formula with ScaleType above
                // zero. Otherwise CurrentWorkOrder keeps the values from the previous order.
                if (currentWorkOrder != null && currentWorkOrder.ScaleFormulaModels != null && currentWorkOrder.ScaleFormulaModels.Count(ft => ft.ScaleType > 0) > 0)
                {
                    CurrentWorkOrder.WorkOrderNo = currentWorkOrder.WorkOrderNo;
                    CurrentWorkOrder.LotNo = currentWorkOrder.LotNo;
                    CurrentWorkOrder.FormulaNo = currentWorkOrder.FormulaNo;
                    CurrentWorkOrder.FormulaName = currentWorkOrder.FormulaName;
                    CurrentWorkOrder.Batch = currentWorkOrder.Batch;
                    CurrentWorkOrder.CurrentBatch = currentWorkOrder.CurrentBatch;
                    CurrentWorkOrder.LineNo = currentWorkOrder.LineNo;
                    CurrentWorkOrder.SectionDischarges = currentWorkOrder.SectionDischarges;
                }
                // These two calls run even when nothing was copied, so listeners always get a
                // refresh, possibly with stale data.
                UpdateWorkOrderSchedule();
                OnRefreshWorkOrder(CurrentWorkOrder);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers such as Call_A go on to WeighRun
                // regardless.
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 叫料信号A
        /// </summary>
        private void Call_A()
        {
            // Handles the call signal for the first line, Lines[0]. With several lines it either
            // starts the line's order or discharges it once it has been called. With one line it
            // only judges and runs a discharge.
            try
            {
                // arrLog is a shared field that is replaced before every write, so each
                // WriteReadmeLog call gets only the messages added since.
                arrLog = new ArrayList();
                arrLog.Add("A 叫料信号 执行判断");
                arrLog.Add("机台状态" + MachineAttribute.SystemButtonRun);
                arrLog.Add(string.Format("机台本地{0}", SystemState.Loacl));
                arrLog.Add(string.Format("机台远端{0}", SystemState.Remote));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                // Outside automatic mode the signal is only logged and nothing changes.
                if (MachineAttribute.SystemButtonRun == SRunEnum.Automatic)
                {
                    // Multi-line mode. The order is the first in the list whose LineNo equals
                    // Lines[0], whatever its production state. If Lines is null or empty, neither
                    // branch runs.
                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("多线");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                        //获取当前排号的工单
                        WorkOrderModel currentWorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                        if (currentWorkOrder != null)//有List中还有未生产或者正在生产的工单
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("存在下料的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                            // Call is set the first time a signal reaches this order. A later
                            // signal for a called order moves it to the discharge path.
                            if (currentWorkOrder.Call)//已经叫料
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("已经叫料，执行判断判断");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                //检查排料情况
                                bool discharge = ButtonDischargeJudge(MachineAttribute.Lines[0], true, false);
                                if (currentWorkOrder.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)//当前正在生产
                                {
                                    if (discharge)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("可以排料，执行排料动作");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                        // DischargeRun does not take currentWorkOrder. It finds
                                        // the in-production order itself, which here is this
                                        // order.
                                        DischargeRun();
                                    }
                                    else
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("不可以可以排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                    }
                                }
                                else
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前工单还未生产，不可以可以排料");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                }
                            }
                            else//还没叫料
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("未叫料");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                // Weighing starts only when no order at all is InProduction.
                                // Example: line B's order is in production when line A is called,
                                // so the count is 1. A's order is then only marked Call, and later
                                // A signals log "not yet in production" until B's order leaves
                                // that state.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)//当前没有工单正在生产(默认最多只能有一个工单在正在生产)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("叫料成功，执行计量动作");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                    // The order is set to Call and InProduction before
                                    // RefreshCurrentBatchFormula runs. That method looks the order
                                    // up by InProduction, so reversing these steps would refresh
                                    // the wrong order or none.
                                    OnUpdateWorkOrderState(currentWorkOrder.WorkOrderNo, 2);
                                    currentWorkOrder.Call = true;
                                    currentWorkOrder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    // Refreshing before WeighRun means CurrentWorkOrder already
                                    // holds this order's header fields when weighing begins.
                                    RefreshCurrentBatchFormula();
                                    //执行计量
                                    WeighRun();
                                }
                                else
                                {
                                    // The order is still marked Call and its state updated even
                                    // though weighing does not start. That is why the next signal
                                    // takes the called path above.
                                    OnUpdateWorkOrderState(currentWorkOrder.WorkOrderNo, 2);
                                    currentWorkOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                }
                            }
                        }
                        else //没有List中无未生产或者正在生产的工单
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("不存在下料的工单,执行获取数据库工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                            // No order for this line is in the list, so GetWorkOrder is asked for
                            // this line alone. The list is then searched again with the same line
                            // predicate.
                            GetWorkOrder(new string[] { MachineAttribute.Lines[0] }, false);
                            WorkOrderModel getCurrentWorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                            if (getCurrentWorkOrder != null)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("有需要生产的工单");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                // The same one-in-production rule applies to a freshly fetched
                                // order, with the same marking order before
                                // RefreshCurrentBatchFormula and WeighRun.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)//当前没有工单正在生产
                                {
                                    //执行计量
                                    OnUpdateWorkOrderState(getCurrentWorkOrder.WorkOrderNo, 2);
                                    getCurrentWorkOrder.Call = true;
                                    getCurrentWorkOrder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(getCurrentWorkOrder.WorkOrderNo, 2);
                                    getCurrentWorkOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                                }
                            }
                            else
                            {
                                // Nothing was found for the line, so no state changes and the next
                                // signal will query again.
                                arrLog = new ArrayList();
                                arrLog.Add("没有需要生产的工单");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                            }
                        }
                    }
                    else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("单线,执行排料判断");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                        bool discharge = ButtonDischargeJudge(MachineAttribute.Lines[0], true, false);
                        if (discharge)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("可以排料,执行排料");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                            DischargeRun();
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("不可以排料");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "ACALL");
                        }
                    }
                }           
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 叫料信号B
        /// </summary>
        private void Call_B()
        {
            // Handles the call signal for the second line, Lines[1], with the same decisions as
            // Call_A. It acts only in multi-line mode. With one line, or when Lines is null, it
            // only logs.
            try
            {
                // Written under the BCALL log category, so line B's trace stays separate from
                // ACALL.
                arrLog = new ArrayList();
                arrLog.Add("A 叫料信号 执行判断");
                arrLog.Add("机台状态" + MachineAttribute.SystemButtonRun);
                arrLog.Add(string.Format("机台本地{0}", SystemState.Loacl));
                arrLog.Add(string.Format("机台远端{0}", SystemState.Remote));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                if (MachineAttribute.SystemButtonRun == SRunEnum.Automatic)
                {
                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("多线");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                        // Matches on Lines[1]. When there are more than one line, index 1 always
                        // exists.
                        WorkOrderModel currentWorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1]).FirstOrDefault();
                        if (currentWorkOrder != null)//有List中还有未生产或者正在生产的工单
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("存在生产的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                            if (currentWorkOrder.Call)//已经叫料
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("已经叫料，判断是否排料");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                //检查排料情况
                                bool discharge = ButtonDischargeJudge(MachineAttribute.Lines[1], true, false);
                                if (currentWorkOrder.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)//当前正在生产
                                {
                                    if (discharge)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("可以排料，执行排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                        DischargeRun();
                                    }
                                    else
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("不可以可以排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                    }
                                }
                                else
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前工单还未生产,不可以可以排料");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                }
                            }
                            else//还没叫料
                            {
                                // The same rule as line A: start only when no order is
                                // InProduction, otherwise mark Call and wait.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)//当前没有工单正在生产(默认最多只能有一个工单在正在生产)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("无正在生产的工单，执行生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                    OnUpdateWorkOrderState(currentWorkOrder.WorkOrderNo, 2);
                                    currentWorkOrder.Call = true;
                                    currentWorkOrder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    //执行计量
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(currentWorkOrder.WorkOrderNo, 2);
                                    currentWorkOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                }
                            }
                        }
                        else //没有List中还有未生产或者正在生产的工单
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("不存在生产的工单，获取数据库所需要的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                            // Fetches orders for the second line only, then searches the list
                            // again for that line.
                            GetWorkOrder(new string[] { MachineAttribute.Lines[1] }, false);
                            WorkOrderModel getCurrentWorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1]).FirstOrDefault();
                            if (getCurrentWorkOrder != null)
                            {
                                // A fetched order starts only if nothing else is in production.
                                // The Call and InProduction flags are set before
                                // RefreshCurrentBatchFormula reads them.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)//当前没有工单正在生产
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("获取到工单，执行生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                    OnUpdateWorkOrderState(getCurrentWorkOrder.WorkOrderNo, 2);
                                    getCurrentWorkOrder.Call = true;
                                    getCurrentWorkOrder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    //执行计量
                                    RefreshCurrentBatchFormula();
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(getCurrentWorkOrder.WorkOrderNo, 2);
                                    getCurrentWorkOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("获取到工单，有工单正在生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                                }
                            }
                            else
                            {
                                // No order was returned for the line, so no state changes.
                                arrLog = new ArrayList();
                                arrLog.Add("没有获取到工单，执行生产");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                            }
                        }
                    }                  
                    else
                    {
                        // Reached when Lines is null or holds one line, because single-line calls
                        // go through Call_A.
                        arrLog = new ArrayList();
                        arrLog.Add("单线,B线不存在单线叫料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "BCALL");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 排料运行
        /// </summary>
        protected void DischargeRun()
        {
            // Discharges the first WaitingDischarge section of the in-production order. The
            // section is marked Discharging at once, and one background worker is started for each
            // of its scale discharges.
            try
            {
                // Messages are collected here and written once to the Station log at the end, even
                // when no order or section was found.
                arrLog = new ArrayList();
                arrLog.Add("开始排料");
                WorkOrderModel currentWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (currentWorkOrder != null && currentWorkOrder.SectionDischarges != null)
                {
                    SectionDischargeModel curDischarge = currentWorkOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                    if (curDischarge != null && curDischarge.ScaleDischarges != null)
                    {
                        arrLog.Add(string.Format("工单号{0},批次{1}，排料段{2}", curDischarge.WorkOrderNo, curDischarge.CurrentBatch, curDischarge.Section));
                        arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", curDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                        arrLog.Add("修改为正在排料");
                        // The status changes before any worker runs. A repeated call therefore
                        // moves on to the next waiting section, and HostScaleReadyJudge stops
                        // counting this one.
                        curDischarge.SectionDischargeStatus = SectionDischargeEnum.Discharging;
                        // Each loop iteration gets its own ItemDischarge variable, so every worker
                        // lambda uses its own scale entry.
                        foreach (var ItemDischarge in curDischarge.ScaleDischarges)
                        {
                            using (var bw = new System.ComponentModel.BackgroundWorker())
                            {
                                bw.DoWork += (send, args) =>
                                {
                                    try
                                    {
                                        // Looks up the host scale whose ScaleType matches the
                                        // entry, skipping null slots. If none matches, the worker
                                        // starts nothing.
                                        ScaleEx ItemScale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ItemDischarge.ScaleType).FirstOrDefault();
                                        short tmpLine = 0;
                                        // Waits Interval seconds on the worker thread, so scales
                                        // are staggered. For example, an Interval of 3 sleeps 3000
                                        // ms and an Interval of 0 starts at once.
                                        Thread.Sleep(ItemDischarge.Interval * 1000);
                                        // Picks the line code to pass to the scale. It is 1 when
                                        // the order's LineNo equals Lines[0] and 2 when it equals
                                        // Lines[1]. It stays 0 for a single line, when Lines is
                                        // null, or when the LineNo matches neither. Example: with
                                        // Lines {"L1","L2"} and LineNo "L2", the code is 2.
                                        if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                                        {
                                            if (currentWorkOrder.LineNo == MachineAttribute.Lines[0])
                                            {
                                                tmpLine = 1;
                                            }
                                            else if (currentWorkOrder.LineNo == MachineAttribute.Lines[1])
                                            {
                                                tmpLine = 2;
                                            }
                                        }
                                        else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                                        {
                                            tmpLine = 0;
                                        }
                                        if (ItemScale != null)
                                        {
                                            ItemScale.DischargeStart(tmpLine);
                                        }
                                        args.Result = 0;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.GetIns().WriteErrorLog(ex);
                                    }
                                };
                                bw.RunWorkerCompleted += (send, args) =>
                                {
                                    bw.Dispose();
                                };
                                // RunWorkerAsync returns at once, so all workers start together.
                                // The Station log is written before any scale has begun
                                // discharging.
                                bw.RunWorkerAsync();
                            }
                        }
                    }
                }
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "Station");
            }
            catch (Exception ex)
            {
                // Only errors on the calling thread reach this handler; worker errors are logged
                // inside each worker.
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        #endregion
        #region 放料磅秤备妥判断
        /// <summary>
        /// 主秤备妥判断
        /// </summary>
        private void HostScaleReadyJudge()
        {
            // Checks whether the first waiting section of the in-production order is ready. When
            // every scale discharge of that section has KeepReady set, a batch completion is
            // recorded if this is the last waiting section. The host discharge is then issued for
            // the order's line.
            try
            {
                // The lock makes concurrent judges run one at a time, so two of them cannot both
                // add the same completion.
                lock (lockScaleReadyJudge)
                {
                    WorkOrderModel currentWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                    if (currentWorkOrder != null && currentWorkOrder.SectionDischarges != null)
                    {
                        // Counts the waiting sections. A count of 1 below means the section being
                        // judged is the last one of the batch.
                        int waitSectionDischarge = currentWorkOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).Count();
                        if (waitSectionDischarge > 0)
                        {
                            SectionDischargeModel readySectionDischarge = currentWorkOrder.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                            if (readySectionDischarge != null && readySectionDischarge.ScaleDischarges != null)
                            {
                                // No scale with KeepReady false means all are ready. An empty
                                // ScaleDischarges list also passes, because its count is 0.
                                if (readySectionDischarge.ScaleDischarges.Count(kr => kr.KeepReady == false)==0)
                                {
                                    //设置备妥
                                    if (waitSectionDischarge == 1)//当前只剩下最后一个 完成那么增加当前批次完成
                                    {
                                        WorkOrderCompletionModel tmpCompletion = new WorkOrderCompletionModel();
                                        tmpCompletion.WorkOrderNo = currentWorkOrder.WorkOrderNo;
                                        tmpCompletion.Batch = currentWorkOrder.CurrentBatch;
                                        // FinishBatch only moves forward, so a repeated judge for
                                        // the same batch adds no second completion. Example: with
                                        // CurrentBatch 4 and FinishBatch 3, the completion is
                                        // added and FinishBatch becomes 4. A repeated judge with
                                        // CurrentBatch still 4 skips this step.
                                        if (tmpCompletion.Batch > currentWorkOrder.FinishBatch)
                                        {
                                            currentWorkOrder.FinishBatch = tmpCompletion.Batch;
                                            AddWorkOrderCompletion(tmpCompletion);
                                            UpdateWorkOrderFinishBatch(tmpCompletion.WorkOrderNo, tmpCompletion.Batch);
                                        }
                                        // Reached when the current batch hits the target. The
                                        // state passed is 1 when TargetBatch is below Batch and 3
                                        // otherwise. Example: with Batch 10, a TargetBatch of 6
                                        // gives 1 and a TargetBatch of 10 gives 3.
                                        if (currentWorkOrder.CurrentBatch >= currentWorkOrder.TargetBatch)
                                        {
                                            OnUpdateWorkOrderState(currentWorkOrder.WorkOrderNo, currentWorkOrder.TargetBatch < currentWorkOrder.Batch ? 1 : 3);
                                        }
                                    }
                                    //发布指令
                                    ProcessHostDischarge(currentWorkOrder.LineNo);
                                }
                                // This log is written whenever a waiting section exists, ready or
                                // not. Each scale type is followed by its KeepReady flag.
                                arrLog = new ArrayList();
                                arrLog.Add("磅秤计量和排完完成 备妥判断");
                                arrLog.Add(string.Format("工单号{0},批次{1}，段{2}备妥", readySectionDischarge.WorkOrderNo, readySectionDischarge.CurrentBatch, readySectionDischarge.Section));
                                arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", readySectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString() + sn.KeepReady))));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Normal, "Station");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the lock is released when the lock block is
                // left.
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        #endregion

    }
}

/*
 * Handles the host scales' event callbacks and moves each scale through weighing, check-weighing,
 * discharge and middle-bucket discharge for the work orders in listWorkOrders. Each handler first
 * finds the scale's ScaleEx in HostScales by scale type. Most handlers then find the work order
 * named by the scale's MeasuringSection or StaySection and update section states and the KeepReady
 * and DischargeComplete flags in that work order's SectionDischarges. Formula detail entries for a
 * scale, batch and section are added by AddScaleBatchSectionFormula and removed by
 * RemoveScaleBatchSectionFormula once the section has discharged. After a discharge, continuous
 * production advances the batch counter and calls MeasurementStart(1) while sections remain
 * WaitingMeasuring, and SystemRunning starts the cycle on a single-line machine.
 */
using Common;
using ControllerLib.Business.Convert;
using ControllerLib.Business.DataBase;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Exceptions;
using ControllerLib.Business.Model;
using ControllerLib.Business.Monitor;
using ControllerLib.Business.Scales;
using ControllerLib.Business.Sockets;
using ControllerLib.Business.Tcp;
using ControllerLib.Business.Work;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LogType = Common.Log.LogType;

namespace ControllerLib.Business.Component
{
    public partial class PCMachine : CustomMachine
    {
        /// <summary>
        /// Runs when a scale reports that weighing has ended. It marks the scale's measuring
        /// section and the lowest-numbered in-measurement section of the scale's formula Complete.
        /// A middle-bucket scale may then discharge; a direct scale is instead flagged ready on the
        /// section's discharge entry, and HostScaleReadyJudge is called.
        /// </summary>
        private void Scale_OnReceiveData(ScaleAttribute ScaleProperty)
        {
            try
            {
                // The lock serialises concurrent calls of this handler, so two end-of-weighing
                // reports are not applied to the same section lists at once.
                lock (lockReceiveData)
                {
                    // arrLog is a shared field, and each log message gets a fresh ArrayList before
                    // it is passed to WriteReadmeLog.
                    arrLog = new ArrayList();
                    arrLog.Add("称量结束，数据上传");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());

                    // The scale is matched by ScaleType alone, and null entries in HostScales are
                    // skipped; if no scale matches, scaleEx stays null and the else branch below
                    // logs the miss.
                    ScaleEx scaleEx = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)
                        .FirstOrDefault();
                    // A MeasuringSection with a blank WorkOrderNo is treated as no section in
                    // progress.
                    if (scaleEx != null && scaleEx.MeasuringSection != null && !string.IsNullOrWhiteSpace(scaleEx.MeasuringSection.WorkOrderNo))
                    {
                        // MeasuringSection is marked Complete before the work order is looked up,
                        // so it stays Complete even if the lookups below find nothing.
                        scaleEx.MeasuringSection.SectionProductionEnum = SectionProductionEnum.Complete;

                        WorkOrderModel nowWorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderNo == scaleEx.MeasuringSection.WorkOrderNo)
                            .FirstOrDefault();
                        if (nowWorkOrderModel != null && nowWorkOrderModel.ScaleFormulaModels != null)
                        {
                            ScaleFormulaModel scaleFormulaModel = nowWorkOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType)
                            .FirstOrDefault();
                            ///所有段秤重完成
                            if (scaleFormulaModel != null && scaleFormulaModel.SectionFormulaModels != null)
                            {
                                // Takes the lowest Section still InMeasurement; for sections 1, 2
                                // and 3 where 2 and 3 are InMeasurement, section 2 is completed
                                // here and section 3 waits for the next report.
                                SectionFormulaModel sectionFormula = scaleFormulaModel.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.InMeasurement).OrderBy(se => se.Section).FirstOrDefault();
                                if (sectionFormula != null)
                                {
                                    sectionFormula.SectionProductionEnum = SectionProductionEnum.Complete;

                                    // A middle scale discharges into its bucket here only when
                                    // StaySection reports WaitingMeasuring; otherwise
                                    // Scale_OnMiddleDischargeComplete starts the discharge later,
                                    // because it runs DischargeRun once MeasuringSection is
                                    // Complete.
                                    if (scaleEx.ScaleProperty.IsMiddleScale)
                                    {
                                        //称量完成 执行排料
                                        if (scaleEx.StaySection != null && scaleEx.StaySection.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring)
                                        {
                                            scaleEx.DischargeRun();
                                        }
                                    }
                                    else
                                    {
                                        if (nowWorkOrderModel.SectionDischarges != null)
                                        {
                                            // The discharge entry is matched by the section number
                                            // just completed, and only entries of this scale type
                                            // are flagged KeepReady.
                                            SectionDischargeModel sectionDischarge = nowWorkOrderModel.SectionDischarges.Where(s => s.Section == sectionFormula.Section).FirstOrDefault();

                                            if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                                            {
                                                foreach (ScaleDischargeModel sd in sectionDischarge.ScaleDischarges)
                                                {
                                                    if (sd.ScaleType == ScaleProperty.ScaleType)
                                                    {
                                                        sd.KeepReady = true;

                                                        arrLog = new ArrayList();
                                                        arrLog.Add($"计量完成，不存在中间桶磅秤{ScaleProperty.ScaleType.ToString()} 工单号{sectionDischarge.WorkOrderNo},批次{scaleEx.MeasuringSection.CurrentBatch}，段{sectionDischarge.Section}备妥");
                                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, "Station");
                                                    }
                                                }
                                            }
                                        }

                                        // Runs after the KeepReady flags above are updated, and
                                        // also when no discharge entry matched.
                                        HostScaleReadyJudge();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnReceiveData");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the handler are logged to the controller log and not rethrown,
                // so the caller raising the event never sees them.
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }

        /// <summary>
        /// Runs when a scale's discharge flag is complete. A middle scale starts MiddleDischargeRun
        /// and any other scale starts DischargeRun; unlike the other handlers, no lock is taken
        /// here.
        /// </summary>
        private void CustomMachine_OnDischargeFlagComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                ScaleEx scaleEx = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)
                        .FirstOrDefault();
                if (scaleEx.ScaleProperty.IsMiddleScale)
                {
                    scaleEx.MiddleDischargeRun();
                }
                else
                {
                    scaleEx.DischargeRun();
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }

        /// <summary>
        /// Runs when a scale finishes discharging. It clears KeepReady and sets DischargeComplete
        /// on the section's discharge entry, removes that batch and section's formula details and
        /// disposes MeasuringSection. It then advances or ends the batch cycle, starts the next
        /// measurement if sections are waiting, and finally calls
        /// HostScaleSectionDischargeCompleteJudge.
        /// </summary>
        private void Scale_OnDischargeComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                lock (lockDischargeComplete)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("计量磅秤排料完成");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());

                    ScaleEx scaleEx = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)
                        .FirstOrDefault();
                    if (scaleEx != null && scaleEx.MeasuringSection != null && !string.IsNullOrWhiteSpace(scaleEx.MeasuringSection.WorkOrderNo))
                    {
                        WorkOrderModel nowWorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderNo == scaleEx.MeasuringSection.WorkOrderNo)
                            .FirstOrDefault();
                        if (nowWorkOrderModel.SectionDischarges != null)
                        {
                            // The discharge entry is picked by the Section of the measuring
                            // section that has just discharged.
                            SectionDischargeModel sectionDischarge = nowWorkOrderModel.SectionDischarges.Where(s => s.Section == scaleEx.MeasuringSection.Section).FirstOrDefault();

                            if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                            {
                                foreach (ScaleDischargeModel sd in sectionDischarge.ScaleDischarges)
                                {
                                    if (sd.ScaleType == ScaleProperty.ScaleType)
                                    {
                                        // Resetting KeepReady and setting DischargeComplete
                                        // together moves the entry from waiting-to-discharge to
                                        // discharged.
                                        sd.KeepReady = false;
                                        sd.DischargeComplete = true;
                                    }
                                }
                            }
                        }

                        // Batch and section are read from MeasuringSection before it is disposed
                        // on the next line, so the formula details removed are those of the
                        // section just discharged.
                        RemoveScaleBatchSectionFormula(ScaleProperty, scaleEx.MeasuringSection.CurrentBatch, scaleEx.MeasuringSection.Section);
                        scaleEx.MeasuringSection.Dispose();

                        if (nowWorkOrderModel != null && nowWorkOrderModel.ScaleFormulaModels != null)
                        {
                            ///段磅秤公式执行完毕
                            ScaleFormulaModel scaleFormula = nowWorkOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType)
                               .FirstOrDefault();
                            if (scaleFormula != null && scaleFormula.SectionFormulaModels != null)
                            {
                                // True when every section of this scale's formula is Complete; an
                                // empty section list also counts, because 0 equals 0.
                                if (scaleFormula.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.Complete) == scaleFormula.SectionFormulaModels.Count)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("所有段计量完成");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());
                                    //连续生产 计量批次加1  段信息修正问待计量
                                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1 && MachineAttribute.IsContinuousBatch)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("当前为连续生产");
                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());

                                        // Example: with Batch 3 and CurrentBatch 2, the counter
                                        // becomes 3 and every section goes back to
                                        // WaitingMeasuring; with CurrentBatch already 3, the
                                        // scale's metering ends instead.
                                        if (scaleFormula.CurrentBatch < scaleFormula.Batch)
                                        {
                                            scaleFormula.CurrentBatch += 1;

                                            arrLog = new ArrayList();
                                            arrLog.Add($"磅秤批次加 1 ,当前批次{scaleFormula.CurrentBatch}");
                                            arrLog.Add("段计量状态修改为等待计量中");
                                            Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());

                                            scaleFormula.SectionFormulaModels.ForEach(scs => scs.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring);
                                        }
                                        else
                                        {
                                            //计量完成 上位机流秤事件
                                            arrLog = new ArrayList();
                                            arrLog.Add("连续计量，磅秤计量已结束");
                                            Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());
                                            // MeteringEnd is set on this scale formula before
                                            // OnScaleMetering is called.
                                            scaleFormula.MeteringEnd = true;
                                            OnScaleMetering();

                                        }
                                    }
                                }

                                ///查询待计量的段
                                if (scaleFormula.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring) > 0)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("有待计量的段，执行写入计量旗标");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());

                                    // This check comes after the batch reset above, so a freshly
                                    // reset batch starts measuring at once. When every section is
                                    // Complete and the last batch is done, no section is waiting
                                    // and nothing starts.
                                    scaleEx.MeasurementStart(1);
                                }
                            }
                        }


                        // Called for every discharge that reaches this branch, whether or not a
                        // work order or formula was found.
                        HostScaleSectionDischargeCompleteJudge();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnDischargeComplete");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }


        /// <summary>
        /// Runs when check-weighing finishes. It marks the scale ready on the section's discharge
        /// entry, moves the measuring section into StaySection as Complete and frees
        /// MeasuringSection. Then, like the discharge handler, it advances the batch and starts
        /// measuring any waiting section.
        /// </summary>
        private void CustomMachine_OnCheckComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                lock (lockCheckComplete)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("检重完成");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());

                    ScaleEx scaleEx = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)
                        .FirstOrDefault();
                    if (scaleEx != null && scaleEx.MeasuringSection != null && !string.IsNullOrWhiteSpace(scaleEx.MeasuringSection.WorkOrderNo))
                    {
                        WorkOrderModel nowWorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderNo == scaleEx.MeasuringSection.WorkOrderNo)
                            .FirstOrDefault();
                        if (nowWorkOrderModel.SectionDischarges != null)
                        {
                            SectionDischargeModel sectionDischarge = nowWorkOrderModel.SectionDischarges.Where(s => s.Section == scaleEx.MeasuringSection.Section).FirstOrDefault();

                            if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                            {
                                foreach (ScaleDischargeModel sd in sectionDischarge.ScaleDischarges)
                                {
                                    if (sd.ScaleType == ScaleProperty.ScaleType)
                                    {
                                        sd.KeepReady = true;

                                        arrLog = new ArrayList();
                                        arrLog.Add($"检重完成，磅秤{ScaleProperty.ScaleType.ToString()} 工单号{sectionDischarge.WorkOrderNo},批次{scaleEx.MeasuringSection.CurrentBatch}，段{sectionDischarge.Section}备妥");
                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, "Station");
                                    }
                                }
                            }
                        }
                        // StaySection is set from XMLConvert.DeepCopy of MeasuringSection before
                        // that section is disposed two lines down, so it keeps the work order,
                        // batch and section just checked; Scale_OnMiddleDischargeComplete reads
                        // these values later.
                        scaleEx.StaySection = XMLConvert.DeepCopy<SectionFormulaModel>(scaleEx.MeasuringSection);
                        scaleEx.StaySection.SectionProductionEnum = SectionProductionEnum.Complete;
                        scaleEx.MeasuringSection.Dispose();

                        // Runs before the batch update below and after the KeepReady flags above
                        // are set.
                        HostScaleReadyJudge();

                        if (nowWorkOrderModel != null && nowWorkOrderModel.ScaleFormulaModels != null)
                        {
                            ///段磅秤公式执行完毕
                            ScaleFormulaModel scaleFormula = nowWorkOrderModel.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType)
                               .FirstOrDefault();
                            if (scaleFormula != null && scaleFormula.SectionFormulaModels != null)
                            {
                                ///所有段秤重完成
                                if (scaleFormula.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.Complete) == scaleFormula.SectionFormulaModels.Count)
                                {
                                    //连续生产 计量批次加1  段信息修正问待计量
                                    if (MachineAttribute.IsContinuousBatch)
                                    {
                                        // Here the batch advances whenever IsContinuousBatch is
                                        // set, with no line-count test, and reaching the last
                                        // batch sets no MeteringEnd. Example: with Batch 2 and
                                        // CurrentBatch 1, the counter becomes 2 and every section
                                        // is reset to WaitingMeasuring.
                                        if (scaleFormula.CurrentBatch < scaleFormula.Batch)
                                        {
                                            scaleFormula.CurrentBatch += 1;

                                            scaleFormula.SectionFormulaModels.ForEach(scs => scs.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring);
                                        }
                                    }
                                }

                                ///查询待计量的段
                                if (scaleFormula.SectionFormulaModels.Count(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring) > 0)
                                {
                                    // Starts the next measurement as soon as any section is
                                    // waiting, including sections reset by the batch advance just
                                    // above.
                                    scaleEx.MeasurementStart(1);
                                }
                            }
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnDischargeComplete");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }

        /// <summary>
        /// Runs when a middle bucket finishes discharging, and works on StaySection, the section
        /// held in the bucket. It clears KeepReady, sets DischargeComplete, removes the section's
        /// formula details and disposes it. It then calls HostScaleSectionDischargeCompleteJudge
        /// and lets the scale discharge a section that has already finished weighing.
        /// </summary>
        private void Scale_OnMiddleDischargeComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                lock (lockMiddleDischargeComplete)
                {
                    ScaleEx scaleEx = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)
                            .FirstOrDefault();
                    if (scaleEx != null)
                    {
                        // Without a StaySection that carries a work order number, no discharge
                        // flags or formula details are touched, but the judgement and the
                        // follow-on discharge below still run.
                        if (scaleEx.StaySection != null && !string.IsNullOrWhiteSpace(scaleEx.StaySection.WorkOrderNo))
                        {
                            ///更改排料状态
                            WorkOrderModel nowWorkOrderModel = listWorkOrders.Where(wps => wps.WorkOrderNo == scaleEx.StaySection.WorkOrderNo)
                                .FirstOrDefault();
                            if (nowWorkOrderModel.SectionDischarges != null)
                            {
                                SectionDischargeModel sectionDischarge = nowWorkOrderModel.SectionDischarges.Where(s => s.Section == scaleEx.StaySection.Section).FirstOrDefault();

                                if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                                {
                                    foreach (ScaleDischargeModel sd in sectionDischarge.ScaleDischarges)
                                    {
                                        if (sd.ScaleType == ScaleProperty.ScaleType)
                                        {
                                            arrLog = new ArrayList();
                                            arrLog.Add("修改排料状态为排料完成");
                                            Log.GetIns().WriteReadmeLog(arrLog, LogType.MemoryData, ScaleProperty.ScaleType.ToString());

                                            sd.KeepReady = false;
                                            sd.DischargeComplete = true;
                                        }
                                    }
                                }
                            }

                            // Batch and section come from StaySection and are read before it is
                            // disposed on the next lines.
                            RemoveScaleBatchSectionFormula(ScaleProperty, scaleEx.StaySection.CurrentBatch, scaleEx.StaySection.Section);

                            scaleEx.StaySection.Dispose();
                        }


                        HostScaleSectionDischargeCompleteJudge();

                        // A MeasuringSection that is already Complete was weighed while
                        // Scale_OnReceiveData did not start its discharge, and it is discharged
                        // now that the stay section is done.
                        if (scaleEx.MeasuringSection != null && !string.IsNullOrWhiteSpace(scaleEx.MeasuringSection.WorkOrderNo)
                            && scaleEx.MeasuringSection.SectionProductionEnum == SectionProductionEnum.Complete)
                        {
                            scaleEx.DischargeRun();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }

        #region 公共方法
        /// <summary>
        /// Starts production only on a machine with exactly one line. If there is at least one work
        /// order, the first is reported with state 2, every work order is set InProduction and
        /// RefreshCurrentBatchFormula is called before WeighRun. With more than one line, or null
        /// Lines, nothing happens.
        /// </summary>
        public virtual void SystemRunning()
        {
            try
            {
                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                {

                }
                //多投料口订料模式
                else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                {
                    if (listWorkOrders.Count > 0)
                    {
                        // Only the first work order's number is reported with state 2, while every
                        // work order is switched to InProduction on the next line.
                        OnUpdateWorkOrderState(listWorkOrders[0].WorkOrderNo, 2);
                        listWorkOrders.ForEach(ps => ps.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction);
                        RefreshCurrentBatchFormula();
                        WeighRun();
                    }
                }



            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }

        /// <summary>
        /// Builds formula detail entries for one scale section, each stamped with the section's
        /// work order, batch and section and with the scale type as ScaleNo.
        /// RemoveScaleBatchSectionFormula later removes entries by these same three keys.
        /// </summary>
        protected void AddScaleBatchSectionFormula(ScaleAttribute ScaleProperty, SectionFormulaModel sectionFormula, WorkOrderModel workOrderModel)
        {
            try
            {
                List<FormulaDetailModel> formulaDetailModels = new List<FormulaDetailModel>();
                // rubberBatch stays 0 when no rubber scale formula exists. The rubber check sits
                // inside the null test on the section's details, so a section without formula
                // details never reports a batch change.
                int rubberBatch = 0;
                //虚拟添加当前批次配方
                if (sectionFormula.FormulaDetailModels != null)
                {
                    foreach (FormulaDetailModel fd in sectionFormula.FormulaDetailModels)
                    {
                        formulaDetailModels.Add(new FormulaDetailModel()
                        {
                            Sequence = fd.Sequence,
                            WorkOrderNo = sectionFormula.WorkOrderNo,
                            CurrentBatch = sectionFormula.CurrentBatch,
                            ScaleNo = (int)ScaleProperty.ScaleType,
                            Section = sectionFormula.Section,
                            MaterialNo = fd.MaterialNo,
                            MaterialName = fd.MaterialName,
                            SetValue = fd.SetValue
                        });
                    }


                    // The Count check ensures that FirstOrDefault on the next line finds a rubber
                    // scale formula. Example: a rubber CurrentBatch of 1 and a section
                    // CurrentBatch of 2 give OnWorkOrderBatchChange(workOrderNo, 2, true), and an
                    // equal or higher rubber batch reports nothing.
                    if (workOrderModel.ScaleFormulaModels.Count(s => s.ScaleType == ScaleTypeEnum.RubberScale) > 0)
                    {
                        rubberBatch = workOrderModel.ScaleFormulaModels.Where(s => s.ScaleType == ScaleTypeEnum.RubberScale).FirstOrDefault().CurrentBatch;

                        if (rubberBatch < sectionFormula.CurrentBatch)
                        {
                            ///更改胶料批次
                            OnWorkOrderBatchChange(workOrderModel.WorkOrderNo, sectionFormula.CurrentBatch, true);
                        }
                    }


                }
                //添加到当前投料工单配方
                foreach (FormulaDetailModel fd in CurrentWorkOrder.FormulaDetailModels)
                {
                    formulaDetailModels.Add(new FormulaDetailModel()
                    {
                        Sequence = fd.Sequence,
                        WorkOrderNo = fd.WorkOrderNo,
                        CurrentBatch = fd.CurrentBatch,
                        ScaleNo = fd.ScaleNo,
                        Section = fd.Section,
                        MaterialNo = fd.MaterialNo,
                        MaterialName = fd.MaterialName,
                        SetValue = fd.SetValue,
                        ActualValue = fd.ActualValue,
                        MeteringEnum = fd.MeteringEnum
                    });
                }
                CurrentWorkOrder.FormulaDetailModels.AddRange(formulaDetailModels);



            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }

        /// <summary>
        /// Removes from CurrentWorkOrder.FormulaDetailModels every entry whose ScaleNo,
        /// CurrentBatch and Section all match the arguments, which are the keys
        /// AddScaleBatchSectionFormula stamps on its entries.
        /// </summary>
        protected void RemoveScaleBatchSectionFormula(ScaleAttribute ScaleProperty, int CurrentBatch, int Section)
        {
            try
            {
                List<FormulaDetailModel> formulaDetailModels = new List<FormulaDetailModel>();
                // Matching and removal run under the collection's LockRefresh, so they both work
                // on the same contents.
                lock (CurrentWorkOrder.FormulaDetailModels.LockRefresh)
                {
                    //虚拟清空当前批次 当前段配方
                    List<FormulaDetailModel> removefds = CurrentWorkOrder.FormulaDetailModels.Where(s => s.ScaleNo == (int)ScaleProperty.ScaleType && s.CurrentBatch == CurrentBatch && s.Section == Section).ToList();
                    if (removefds != null)
                    {
                        foreach (FormulaDetailModel fd in removefds)
                        {
                            CurrentWorkOrder.FormulaDetailModels.Remove(fd);
                        }
                    }
                }

                foreach (FormulaDetailModel fd in CurrentWorkOrder.FormulaDetailModels)
                {
                    formulaDetailModels.Add(new FormulaDetailModel()
                    {
                        Sequence = fd.Sequence,
                        WorkOrderNo = fd.WorkOrderNo,
                        CurrentBatch = fd.CurrentBatch,
                        ScaleNo = fd.ScaleNo,
                        Section = fd.Section,
                        MaterialNo = fd.MaterialNo,
                        MaterialName = fd.MaterialName,
                        SetValue = fd.SetValue,
                        ActualValue = fd.ActualValue,
                        MeteringEnum = fd.MeteringEnum
                    });
                }
                CurrentWorkOrder.FormulaDetailModels.AddRange(formulaDetailModels);

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Controller);
            }
        }

        #endregion
    }
}

/*
 * Base controller for one scale: it holds the shared ScaleAttribute, the current work order, the
 * measuring sections and two banks of 20 indexed state entries, one for conduit connections and
 * one for alarms. Subclasses add behavior by overriding the virtual hooks, most of which are empty
 * here, and the protected On_ methods raise the matching public events. Each alarm entry change
 * recomputes AlarmStateValue as the OR of all 20 entries, while conduit entry changes go to the
 * overridable Conduit_ValueChange. Record writes go through one WeighingRecord and run on
 * BackgroundWorker threads, and Dispose resets per-batch state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ControllerLib.Business.Model;
using System.Linq;
using ControllerModel;
using Common;
using ControllerDAL;
using Opc.Ua.Reference.Client;
using System.ComponentModel;
using Opc.Ua.Reference.Client.Device;

namespace ControllerLib.Business.Scales
{
    public class ScaleEx : IDisposable
    {
        public ScaleEx(WorkOrderModel CurrentWorkOrder, Dictionary<string, string> systemConfig, ScaleAttribute ScaleProperty, IOpcuaConfig OPCConfig, Server OpcServer)
        {
            // Every step runs inside one try block, so an exception is logged and leaves the later
            // steps undone. For example, a null systemConfig throws at ContainsKey after both
            // state banks are built, and dboWeighingRecord then stays null. ScaleProperty and
            // CurrentWorkOrder are stored without null checks.
            try
            {
                this.ScaleProperty = ScaleProperty;
                this.CurrentWorkOrder = CurrentWorkOrder;
                MeasuringSection = new SectionFormulaModel();
                MeasuringSections = new List<SectionFormulaModel>();
                StaySection = new SectionFormulaModel();

                // Entry i of each bank gets Index i+1, so handlers receive 1 to 20. The single
                // entries ConduitStateValue and AlarmStateValue use Index 0 and get no handler, so
                // setting them does not re-enter the bank handlers.
                ConduitStateValues = new StateValueModel[20];
                //连接显示
                ConduitStateValue = new StateValueModel(0);
                 
                AlarmStateValues = new StateValueModel[20];
                AlarmStateValue = new StateValueModel(0);

                //初始化导管连线
                for (int i = 0; i < ConduitStateValues.Count(); i++)
                {
                    ConduitStateValues[i] = new StateValueModel(i + 1);
                    // Subscribes the virtual handler, so an override in a subclass receives every
                    // conduit entry change with its 1-based index.
                    ConduitStateValues[i].ValueChange += new StateValueModel.ValueChangeEventArgs(Conduit_ValueChange);
                }

                //初始化报警
                for (int i = 0; i < AlarmStateValues.Count(); i++)
                {
                    AlarmStateValues[i] = new StateValueModel(i + 1);
                    // Alarm entries feed the private Alarm_ValueChange, which subclasses cannot
                    // override.
                    AlarmStateValues[i].ValueChange += new StateValueModel.ValueChangeEventArgs(Alarm_ValueChange);
                }

                // The connstring value is a format template: DBIP fills placeholder {0} and the
                // literal 15 fills {1}. If either key is missing, the parameterless WeighingRecord
                // constructor is used instead. A template that uses a higher placeholder throws
                // FormatException, which is logged and leaves dboWeighingRecord null.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWeighingRecord = new WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    dboWeighingRecord = new WeighingRecord();
                }

            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 输出属性
        /// </summary>
        public ScaleAttribute ScaleProperty { get; set; }

        /// <summary>
        /// 导线连接状态
        /// </summary>
        public StateValueModel ConduitStateValue { get; set; }

        /// <summary>
        /// 导线连接状态(多个值重载)
        /// </summary>
        public StateValueModel[] ConduitStateValues { get; set; }

        /// <summary>
        /// 报警（值重载）
        /// </summary>
        public StateValueModel AlarmStateValue { get; set; }

        /// <summary>
        /// 报警值重载（多个值）
        /// </summary>
        public StateValueModel[] AlarmStateValues { get; set; }

        public WorkOrderModel CurrentWorkOrder { get; set; }
        /// <summary>
        /// 称量段
        /// </summary>
        public SectionFormulaModel MeasuringSection { get; set; }
        /// <summary>
        /// 保存称量段 用于称量断开点续称 继续称量只需要重新赋值
        /// </summary>
        public List<SectionFormulaModel> MeasuringSections { get; set; }

        /// <summary>
        /// 滞留量段
        /// </summary>
        public SectionFormulaModel StaySection { get; set; }
        protected ArrayList arrLog;
        /// <summary>
        /// Shared by all four record helpers; since each runs its write on its own
        /// BackgroundWorker, calls made close together can reach this instance at the same time.
        /// </summary>
        protected WeighingRecord dboWeighingRecord;

        #region 事件
        /// <summary>
        /// Every event carries a ScaleAttribute, and the On_ methods forward whichever instance
        /// their caller passes, so handlers read the whole scale state from one argument.
        /// </summary>
        public delegate void ScaleActionEventArgs(ScaleAttribute ScaleProperty);
        //下发公式
        public event ScaleActionEventArgs OnSendFormula;
        //接收数据
        public event ScaleActionEventArgs OnReceiveData;
        //放料完成
        public event ScaleActionEventArgs OnDischargeComplete;
        //放料结束完成（料位）
        public event ScaleActionEventArgs OnDischargeFlagComplete;
        //复称完成
        public event ScaleActionEventArgs OnCheckComplete;
        //中间库放料完成
        public event ScaleActionEventArgs OnMiddleDischargeComplete;
        //进料斗需求装载量完成
        public event ScaleActionEventArgs OnBucketStockChangeComplete;
        #endregion

        #region 公共方法

        /// <summary>
        /// 启动称量
        /// </summary>
        /// <param name="value"></param>
        public virtual void MeasurementStart(short value)
        {

        }

        /// <summary>
        /// 写入公式
        /// </summary>
        public virtual void FormulaWrite()
        {

        }

        /// <summary>
        /// 放料中
        /// </summary>
        public virtual void DischargeStart(short value)
        {

        }

        /// <summary>
        /// 放料
        /// </summary>
        public virtual void DischargeRun()
        {

        }

        /// <summary>
        /// 中间库放料运行中
        /// </summary>
        public virtual void MiddleDischargeRun()
        {

        }

        /// <summary>
        /// 导管发生改变
        /// </summary>
        protected virtual void Conduit_ValueChange(int AttributeIndex, bool Value)
        {

        }

        /// <summary>
        /// 获取导管状态
        /// </summary>
        /// <param name="ConduitNo"></param>
        protected virtual void GetConduitWeighing(long ConduitNo)
        {

        }

        /// <summary>
        /// 报警发生改变
        /// </summary>
        /// <param name="AttributeIndex"></param>
        /// <param name="Value"></param>
        private void Alarm_ValueChange(int AttributeIndex, bool Value)
        {
            // Ignores its arguments and recomputes from all 20 entries each time. If only entry 3
            // is true the result is true, and when entry 3 returns to false the result becomes
            // false. The assignment always fires AlarmStateValue's notifications, even when the
            // result has not changed.
            try
            {
                //根据每组报警值情况，得到最终报警状态值
                bool[] result = AlarmStateValues.Select(v => v.Value).ToArray();

                // Any single true entry is enough; all false, which is also the starting state,
                // gives false.
                AlarmStateValue.Value = result.Where(s => s == true).Count() > 0 ? true : false;
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 添加实时重量
        /// </summary>
        /// <param name="weighingRecordModel"></param>
        protected void AddWeighingRealTimeValue(WeighingRecordModel weighingRecordModel)
        {
            // The insert runs on a thread-pool thread and the method returns at once. Insert
            // errors are caught inside DoWork and logged at Debug level, so the completion handler
            // runs whether or not the row was written.
            try
            {
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += delegate (object send, DoWorkEventArgs args) {
                        try
                        {
                            dboWeighingRecord.AddRealTimeWeighingRecord(weighingRecordModel);
                        }
                        catch (Exception e)
                        {
                            Log.GetIns().WriteErrorLog(e, Log.LogType.Debug);
                        }
                    };

                    backgroundWorker.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args) {
                        // OnBucketStockChangeComplete is raised here after the insert attempt
                        // finishes, on the context captured by RunWorkerAsync, or on a pool thread
                        // if there is none.
                        On_BucketStockChangeComplete(ScaleProperty);
                        backgroundWorker.Dispose();
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 添加称量记录
        /// </summary>
        /// <param name="WeighingRecordModels"></param>
        protected void AddWeighingRecord(List<WeighingRecordModel> WeighingRecordModels)
        {
            try
            {
                // An empty list starts no worker, and a null list throws here and is logged at
                // Error level. The worker reads the same list instance later, so items the caller
                // adds or removes before it runs are included or left out.
                if (WeighingRecordModels.Count > 0)
                {
                    using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += delegate (object send, DoWorkEventArgs args) {
                            try
                            {
                                dboWeighingRecord.AddWeighingRecord(WeighingRecordModels, false);
                            }
                            catch (Exception e)
                            {
                                // Unlike the other three helpers, a failure here is logged at
                                // Error rather than Debug level, and no event is raised on
                                // completion.
                                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
                            }
                        };

                        backgroundWorker.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args) {
                            backgroundWorker.Dispose();
                        };

                        backgroundWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 添加称重复称数据
        /// </summary>
        /// <param name="weighingRecheckRecordModel"></param>
        protected void AddWeighingRecheckRecord(WeighingRecheckRecordModel weighingRecheckRecordModel)
        {
            // Follows the same background pattern as AddWeighingRealTimeValue but raises no
            // completion event; failures are logged at Debug level.
            try
            {
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += delegate (object send, DoWorkEventArgs args) {
                        try
                        {
                            dboWeighingRecord.AddWeighingRecheckRecord(weighingRecheckRecordModel);
                        }
                        catch (Exception e)
                        {
                            Log.GetIns().WriteErrorLog(e, Log.LogType.Debug);
                        }
                    };

                    backgroundWorker.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args) {
                        backgroundWorker.Dispose();
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 记录放料完成重量数据
        /// </summary>
        /// <param name="dcr"></param>
        protected void AddDischargeCompleteRecord(DischargeCompleteRecordModel dcr)
        {
            // Writes the discharge-complete record in the background. Like the recheck helper it
            // raises no event, so callers get no signal of when or whether the write ended.
            try
            {
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += delegate (object send, DoWorkEventArgs args) {
                        try
                        {
                            dboWeighingRecord.AddDischargeCompleteRecord(dcr);
                        }
                        catch (Exception e)
                        {
                            Log.GetIns().WriteErrorLog(e, Log.LogType.Debug);
                        }
                    };

                    backgroundWorker.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args) {
                        backgroundWorker.Dispose();
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 下发公式事件通知
        /// </summary>
        protected void On_SendFormula(ScaleAttribute ScaleProperty)
        {
            // Raises the event synchronously on the calling thread; with no subscribers the
            // null-conditional call does nothing.
            OnSendFormula?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 接收数据事件通知
        /// </summary>
        protected void On_ReceiveData(ScaleAttribute ScaleProperty)
        {
            OnReceiveData?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 放料完成事件通知
        /// </summary>
        protected void On_DischargeComplete(ScaleAttribute ScaleProperty)
        {
            OnDischargeComplete?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 放料结束完成事件通知
        /// </summary>
        protected void On_DischargeFlagComplete(ScaleAttribute ScaleProperty)
        {
            OnDischargeFlagComplete?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 复称完成事件通知
        /// </summary>
        protected void On_CheckComplete(ScaleAttribute ScaleProperty)
        {
            OnCheckComplete?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 中间库放料完成事件方法
        /// </summary>
        /// <param name="ScaleProperty"></param>
        protected void On_MiddleDischargeComplete(ScaleAttribute ScaleProperty)
        {
            OnMiddleDischargeComplete?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 料斗需求装载量事件
        /// </summary>
        /// <param name="ScaleProperty"></param>
        protected void On_BucketStockChangeComplete(ScaleAttribute ScaleProperty)
        {
            // Besides any direct calls from subclasses, this is also raised from the completion
            // handler of AddWeighingRealTimeValue.
            OnBucketStockChangeComplete?.Invoke(ScaleProperty);
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        protected virtual void ResetDispose()
        {
            // Clears the per-batch fields, and each assignment fires a notification. SetValue and
            // TotalMeteringValue pass through Math.Abs, so 0 stays 0, while values such as
            // ParameterValue, IsWeighting and DischargeStart keep their last values. If
            // ScaleProperty is null the first line throws, the exception is logged and neither
            // section is disposed.
            try
            {
                ScaleProperty.Discharge = false;
                ScaleProperty.MiddleDischarge = false;
                ScaleProperty.TankNo = "";
                ScaleProperty.MaterialNo = "";
                ScaleProperty.MaterialName = "";
                ScaleProperty.SetValue = 0;
                ScaleProperty.TotalMeteringValue = 0;
                ScaleProperty.BucketAsking = false;

                // Only the current MeasuringSection and StaySection are disposed; the saved
                // MeasuringSections list is left as is.
                MeasuringSection.Dispose();
                StaySection.Dispose();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 断开OPC服务
        /// </summary>
        public virtual void OpcDispose()
        {

        }

        /// <summary>
        /// Runs ResetDispose only: it does not call OpcDispose, and event subscriptions stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            ResetDispose();
        }
        #endregion
    }
}

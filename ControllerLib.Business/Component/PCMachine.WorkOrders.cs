/*
 * Keeps the batch counts of the running work order in step when an order is inserted or cut short,
 * loads the work-order queue and silo stock from the database, and wraps the database calls for
 * inserted orders. It also checks whether the remote database host can be reached and starts a
 * loop that publishes machine, order, scale, stock and alarm data as JSON over MQTT once per
 * second. The running order is the first entry in listWorkOrders marked InProduction, and several
 * methods read it. Stock rows are loaded on a background task under MachineAttribute.ListLock, and
 * the MQTT loop reads them under the same lock. Queue rows are added under
 * ScheduleModels.LockRefresh. Database and MQTT errors are logged and swallowed, and the methods
 * that return a value return 0, false or an empty string instead.
 */
using ControllerLib.Business;
using ControllerLib.Business.Component;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Function;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using NetRs;
using NetRsDevice.ICM_M9;
using NetRsDevice.ICM_O3;
using NetRsDevice.Services;
using Opc.Ua;
using Opc.Ua.Client;
using RedisService;
using RedisService.Business;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using ControllerDAL;
using ICMQTT;
using ControllerModel;
using Newtonsoft.Json;
using Common.BaseConfig;
using MQTTnet.Protocol;

namespace ControllerLib.Business.Component
{
    public partial class PCMachine : CustomMachine
    {
        #region 工单管理
        /// <summary>
        /// 更新当前工单批次
        /// </summary>
        /// <returns></returns>
        public override int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch = 0)
        {
            try
            {
                // Only the first order in the InProduction state is changed. If none is in that
                // state, nothing is written and the method returns 0.
                WorkOrderModel CurrentQueueWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (CurrentQueueWorkOrder != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(String.Format("插单或砍单，修改批次工单，{0}在生产中", CurrentQueueWorkOrder.WorkOrderNo));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.StationOP, "Station");

                    // The starting value is the batch the order itself has reached. In
                    // continuous-batch mode it is replaced by the highest batch reached by any
                    // scale formula. For example, scales at batches 2, 3 and 3 give 3, because the
                    // scales can be on different batches.
                    int UpdateBatch = CurrentQueueWorkOrder.CurrentBatch;
                    if (MachineAttribute.IsContinuousBatch && CurrentQueueWorkOrder.ScaleFormulaModels != null)
                    {
                        UpdateBatch = CurrentQueueWorkOrder.ScaleFormulaModels.Max(b => b.CurrentBatch);
                    }
                    // When the order is cut short, the requested end batch is used only if it
                    // exceeds the batch reached above. For example, with batch 3 reached,
                    // EndBatch 6 gives 6, while EndBatch 2 or the default 0 keeps 3.
                    if (WorkOrderEnd)
                    {
                        if (EndBatch > UpdateBatch)
                        {
                            UpdateBatch = EndBatch;
                        }
                        arrLog = new ArrayList();
                        arrLog.Add(String.Format("砍单，修改队列工单设定批次批次{0}", UpdateBatch));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.StationOP, "Station");
                        // The set batch count is lowered or raised only when the order is cut
                        // short. When an order is inserted, only the target batch below changes.
                        CurrentQueueWorkOrder.Batch = UpdateBatch;
                    }
                    arrLog = new ArrayList();
                    arrLog.Add(String.Format("插单或砍单，设定目标批次{0}", UpdateBatch));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.StationOP, "Station");
                    // The target batch is set in both cases, so the order stops at UpdateBatch
                    // whether it was cut or had an order inserted ahead of it.
                    CurrentQueueWorkOrder.TargetBatch = UpdateBatch;
                    // CurrentWorkOrder is the copy used for display. It gets the new batch count
                    // only when it holds the same order number as the queued order.
                    if (CurrentWorkOrder.WorkOrderNo == CurrentQueueWorkOrder.WorkOrderNo)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(String.Format("插单或砍单，设定当前工单显示批次{0}", UpdateBatch));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.StationOP, "Station");
                        CurrentWorkOrder.Batch = UpdateBatch;
                    }
                    if (CurrentQueueWorkOrder.ScaleFormulaModels != null)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(String.Format("插单或砍单，队列中所有磅秤配方目标和设定批次{0}", UpdateBatch));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.StationOP, "Station");
                        // Every scale formula gets the same set and target batch, so no scale goes
                        // on dosing beyond the order's new limit.
                        CurrentQueueWorkOrder.ScaleFormulaModels.ForEach(fb => fb.Batch = UpdateBatch);
                        CurrentQueueWorkOrder.ScaleFormulaModels.ForEach(fb => fb.TargetBatch = UpdateBatch);
                    }
                    // Callers get the batch count that was applied. A return of 0 means either
                    // that no order was in production or that an exception was logged.
                    return UpdateBatch;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
                return 0;
            }
        }
        
        /// <summary>
        /// 更新工单完成和结束批次
        /// </summary>
        /// <param name="WorkOrder"></param>
        /// <returns></returns>
        public override void UpdateWorkOrder(string WorkOrder, int Batch)
        {
            try
            {
                // Writes the batch count to the database for the given order number. A failure is
                // logged under StationSql and is not passed to the caller.
                dboWorkOrder.UpdateWorkOrderTargetBatchNum(WorkOrder, Batch);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSql);
                return;
            }
        }

        /// <summary>
        /// 更新队列工单
        /// </summary>
        public override void UpdateWorkOrderSchedule()
        {
            try
            {
                //读取工单队列
                DataTable dt_workorderlsit = dboWorkOrder.GetWorkOrderList(2);
                // The query runs before the lock is taken. The rows are built into a local list
                // and added in one call, so LockRefresh is held only while the list is being
                // filled.
                lock (ScheduleModels.LockRefresh)
                {
                    List<WorkOrderModel> addWorkOrders = new List<WorkOrderModel>();
                    if (dt_workorderlsit.Rows.Count > 0)
                    {
                        // SerialNo is the 1-based position of the row in the order the query
                        // returned it, so the third row gets "3".
                        int i = 1;
                        foreach (DataRow dr in dt_workorderlsit.Rows)
                        {
                            // Batch comes from the TargetBatchNum column and TargetBatch from
                            // BatchNum. Null numeric columns become 0. Weights are parsed as
                            // double and then cast to decimal. LineNo and LotNo use ToString,
                            // which turns a DBNull into an empty string.
                            WorkOrderModel wo = new WorkOrderModel()
                            {
                                SerialNo = i.ToString(),
                                WorkOrderNo = dr["WorkOrderNo"].ToString(),
                                FormulaNo = dr["ProductNo"].ToString(),
                                Batch = dr["TargetBatchNum"] != DBNull.Value ? Convert.ToInt32(dr["TargetBatchNum"].ToString()) : 0,
                                TargetBatch = dr["BatchNum"] != DBNull.Value ? Convert.ToInt32(dr["BatchNum"].ToString()) : 0,
                                OrderState = dr["OrderState"] != DBNull.Value ? Convert.ToInt32(dr["OrderState"].ToString()) : 0,
                                OrderWeight = dr["OrderWeight"] != DBNull.Value ? (decimal)double.Parse(dr["OrderWeight"].ToString()) : 0,
                                FinishWeight = dr["FinishWeight"] != DBNull.Value ? (decimal)double.Parse(dr["FinishWeight"].ToString()) : 0,
                                LineNo = dr["LineID"].ToString(),
                                LotNo = dr["LotNo"].ToString(),
                            };
                            addWorkOrders.Add(wo);
                            i = i + 1;
                        }
                    }
                    // The rows are appended to whatever ScheduleModels already holds. This method
                    // does not clear the list.
                    ScheduleModels.AddRange(addWorkOrders);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSql);
                return;
            }
        }
        #endregion

        /// <summary>
        /// 更新料仓库存
        /// </summary>
        public override void UpdateBucketStockList()
        {
            // The load runs on a task that is started at once, so the method returns before the
            // stock list is filled. Errors inside the task are logged there and do not reach the
            // caller.
            var Init_Task = new Task(() =>
            {
                try
                {
                    //读取料仓库存
                    DataTable dt_listbucketStock = dboBucketStock.GetBucketStock();
                    // ListLock is the same lock SendBucketStockList takes. The publisher therefore
                    // never enumerates the list while rows are being added.
                    lock (MachineAttribute.ListLock)
                    {
                        List<BucketStockModel> addBuckets = new List<BucketStockModel>();
                        if (dt_listbucketStock.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt_listbucketStock.Rows)
                            {
                                // A DBNull in the text columns becomes an empty string through
                                // ToString. Qty2 is parsed as a double and printed again, so
                                // "12.50" is stored as "12.5", and a null quantity gives "0".
                                BucketStockModel bm = new BucketStockModel()
                                {
                                    AreaNo = dr["AreaNo"] != null ? dr["AreaNo"].ToString() : "",
                                    BucketNo = dr["BucketNo"] != null ? dr["BucketNo"].ToString() : "",
                                    MaterialNo = dr["MaterialNo"] != null ? dr["MaterialNo"].ToString() : "",
                                    MaterialName = dr["PartName"] != null ? dr["PartName"].ToString() : "",
                                    MaterialStock = double.Parse(dr["Qty2"] != DBNull.Value ? dr["Qty2"].ToString() : "0").ToString()
                                };
                                addBuckets.Add(bm);
                            }
                        }
                        // The rows are appended to BucketStockModels. Earlier rows are not removed
                        // here.
                        BucketStockModels.AddRange(addBuckets);
                    }
                }
                catch (Exception ex)
                {
                    Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSql);
                    return;
                }
            });
            Init_Task.Start();
        }

        #region 插单/砍单操作
        /// <summary>
        /// 判断有没有插单工单
        /// </summary>
        /// <returns></returns>
        public override bool CanJumpOrderQueue()
        {
            try
            {
                // Asks the database whether an inserted order is waiting. A database error is
                // logged and reads as false, so the queue carries on as if no order had been
                // inserted.
                return dboWorkOrder.CanJumpOrderQueue();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSql);
                return false;
            }
        }

        /// <summary>
        /// 获取最新插单工单号
        /// </summary>
        /// <returns></returns>
        public override string GetJumpWorkOrderNo()
        {
            try
            {
                // Returns the newest inserted order number from the database. On error it returns
                // an empty string, which callers have to treat as no order.
                return dboWorkOrder.GetJumpWorkOrderNo();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSql);
                return "";
            }
        }

        /// <summary>
        /// 更新插砍单数据
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        /// <param name="jWorkOrderNo"></param>
        public override void UpdateJumpState(string WorkOrderNo, string jWorkOrderNo)
        {
            try
            {
                // Passes both order numbers to the database update. An exception is logged under
                // StationSql and swallowed, so the caller cannot tell whether the state was
                // stored.
                dboWorkOrder.UpdateJumpState(WorkOrderNo, jWorkOrderNo);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSql);
            }
        }
        #endregion

        #region OPC转发、UI显示
        /// <summary>
        /// 刷新磅秤计量状态
        /// </summary>
        protected void OnScaleMetering()
        {
            try
            {
                // Each pair holds the scale type as an int and whether that scale has finished
                // metering for the running order.
                List<KeyValuePair<int, bool>> ScaleMetering = new List<KeyValuePair<int, bool>>();
                if (listWorkOrders.Count > 0)
                {
                    WorkOrderModel CurrentQueueWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == Enum.WorkOrderProductionEnum.InProduction).FirstOrDefault();
                    if (CurrentQueueWorkOrder != null && CurrentQueueWorkOrder.ScaleFormulaModels != null)
                    {
                        foreach(var sm in CurrentQueueWorkOrder.ScaleFormulaModels)
                        {
                            ScaleMetering.Add(new KeyValuePair<int, bool>((int)sm.ScaleType, sm.MeteringEnd));
                        }
                    }
                }
                // The handler is called even when no order is in production. In that case it
                // receives an empty list.
                OnRefreshScaleMetering(ScaleMetering);
            }
            catch(Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
            
        }

        /// <summary>
        /// Opens the manual window with the machine's OPC UA configuration and its scale channel
        /// controller.
        /// </summary>
        public override void OnManualShow()
        {
            OnManualWinShow(OpcuaConfig, ScaleChannelController);
        }
        #endregion
        
        #region 数据库连接检测
        private void TestDBConn()
        {
            try
            {
                if (systemConfig.ContainsKey("RemoteDBIP"))
                {
                    string[] DBIP = systemConfig["RemoteDBIP"].ToString().Split(new char[] { ':' });
                    string DBServer = string.IsNullOrEmpty(DBIP[0]) ? "127.0.0.1" : DBIP[0];
                    string DBPort = DBIP.Length < 2 || string.IsNullOrEmpty(DBIP[1]) ? "80" : DBIP[1];
                    // Only the host part is passed to the link check.
                    bool IPLinkState = CommonFunction.GetIPLinkState(DBServer);
                    if (IPLinkState)
                    {
                        // A single good check clears the failure count and the error flag at once.
                        DbError = 0;
                        DatabaseConnectionError = false;
                    }
                    else
                    {
                        // The error flag is raised only when the failure count goes above 5, which
                        // is the sixth failure in a row. Shorter outages do not raise the alarm.
                        DbError++;
                        if (DbError > 5)
                        {
                            DatabaseConnectionError = true;
                        }
                    }

                    // The alarm group is written only when the flag differs from
                    // SystemState.RemoteDatabaseConnection. Every item in the group gets the same
                    // value and is written asynchronously.
                    if (SystemState.RemoteDatabaseConnection != DatabaseConnectionError)
                    {
                        ZJGroupAlarm.Items.ForEach(v => v.Value = DatabaseConnectionError);
                        ZJGroupAlarm.AsyncWrite(ZJGroupAlarm.Items.ToArray(), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }
        #endregion

        #region 发送信号到MQTT服务端
        /// <summary>
        /// 发送数据到MQTT
        /// </summary>
        private void SendThread()
        {
            try
            {
                // With no MQTT client the loop is never started, and nothing in this file
                // publishes.
                if (icmqttRealTime == null)
                {
                    return;
                }
                // The task runs for the life of the process, and there is no exit condition. Each
                // round publishes seven topics in a fixed order and then sleeps one second.
                var mqttSendData = new Task(() =>
                {
                    while (true)
                    {
                        try
                        {
                            SendRunButton();
                            SendCurrentWorkOrder();
                            SendWoSchedules();
                            SendHostScale();
                            SendScaleList();
                            SendBucketStockList();
                            SendAlarmList();
                        }
                        catch (Exception ex)
                        {
                            // An exception is logged and the loop goes on to the next round, so
                            // one failed publish does not stop the updates.
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
                        }
                        Thread.Sleep(1000);
                    }
                });
                mqttSendData.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// 发送按钮状态
        /// </summary>
        private void SendRunButton()
        {
            try
            {
                if (icmqttRealTime == null) return;
                // Topics follow monitor/json/M/{MachineID}/{name}. For example, machine 7
                // publishes to monitor/json/M/7/RunButton.
                string topic = String.Format("monitor/json/M/{0}/RunButton", MachineAttribute.MachineID);
                MonitorJsonFormat.RealTimeSystem runmodel = new MonitorJsonFormat.RealTimeSystem();
                runmodel.Auto = SystemState.Auto;
                runmodel.Local = SystemState.Loacl;
                runmodel.Remote = SystemState.Remote;
                runmodel.Manual = SystemState.Manual;
                runmodel.Pause = SystemState.Pause;
                runmodel.PLCError = SystemState.PLCError;
                runmodel.Ready = SystemState.Ready;
                string strSerialize = JsonConvert.SerializeObject(runmodel);
                // At-most-once delivery does not retry. A lost message is replaced by the next
                // round a second later.
                icmqttRealTime.Publish(topic, strSerialize, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// 发送队列工单
        /// </summary>
        private void SendWoSchedules()
        {
            try
            {
                if (icmqttRealTime == null) return;
                string topic = String.Format("monitor/json/M/{0}/WoSchedule", MachineAttribute.MachineID);
                List<MonitorJsonFormat.WorkOrderModel> arrWork = new List<MonitorJsonFormat.WorkOrderModel>();
                // Sends the queue as it was loaded by UpdateWorkOrderSchedule, with both batch
                // fields and the weights for each order.
                foreach (WorkOrderModel wm in ScheduleModels)
                {
                    arrWork.Add(new MonitorJsonFormat.WorkOrderModel()
                    {
                        SerialNo = wm.SerialNo,
                        WorkOrderNo = wm.WorkOrderNo,
                        FormulaNo = wm.FormulaNo,
                        FormulaName = wm.FormulaName,
                        OrderState = wm.OrderState,
                        Batch = wm.Batch,
                        TargetBatch = wm.TargetBatch,
                        OrderWeight = wm.OrderWeight,
                        FinishWeight = wm.FinishWeight
                    });
                }
                string strSerialize = JsonConvert.SerializeObject(arrWork);
                icmqttRealTime.Publish(topic, strSerialize, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// 发送配方明细
        /// </summary>
        private void SendScaleList()
        {
            try
            {
                if (icmqttRealTime == null) return;
                string topic = String.Format("monitor/json/M/{0}/ScaleList", MachineAttribute.MachineID);
                List<MonitorJsonFormat.FormulaDetailModel> arrFormula = new List<MonitorJsonFormat.FormulaDetailModel>();
                // The formula lines come from the display copy CurrentWorkOrder, not from the
                // queued order.
                foreach (FormulaDetailModel fm in CurrentWorkOrder.FormulaDetailModels)
                {
                    arrFormula.Add(new MonitorJsonFormat.FormulaDetailModel()
                    {
                        WorkOrderNo = fm.WorkOrderNo,
                        Batch = fm.Batch,
                        ScaleNo = fm.ScaleNo,
                        Section = fm.Section,
                        MaterialNo = fm.MaterialNo,
                        MaterialName = fm.MaterialName,
                        SetValue = fm.SetValue,
                        ActualValue = fm.ActualValue,
                        MeteringEnum = (int)fm.MeteringEnum,
                    });
                }
                string strSerialize = JsonConvert.SerializeObject(arrFormula);
                icmqttRealTime.Publish(topic, strSerialize, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// 发送当前工单
        /// </summary>
        private void SendCurrentWorkOrder()
        {
            try
            {
                if (icmqttRealTime == null) return;
                string topic = String.Format("monitor/json/M/{0}/CurrentProduction", MachineAttribute.MachineID);
                // Only the order and formula identity, the set batch count and the batch reached
                // are sent. The other fields of the JSON model keep their defaults.
                MonitorJsonFormat.WorkOrderModel currentwork = new MonitorJsonFormat.WorkOrderModel();
                currentwork.WorkOrderNo = CurrentWorkOrder.WorkOrderNo;
                currentwork.FormulaNo = CurrentWorkOrder.FormulaNo;
                currentwork.FormulaName = CurrentWorkOrder.FormulaName;
                currentwork.Batch = CurrentWorkOrder.Batch;
                currentwork.CurrentBatch = CurrentWorkOrder.CurrentBatch;

                string strSerialize = JsonConvert.SerializeObject(currentwork);
                icmqttRealTime.Publish(topic, strSerialize, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// 发送磅秤信号
        /// </summary>
        private void SendHostScale()
        {
            try
            {
                if (icmqttRealTime == null || HostScales == null) return;
                // Each scale is published on its own topic, which ends in the scale type as an
                // integer. For example, machine 1 with scale type 3 publishes to
                // monitor/json/M/1/ScaleRealTime/3.
                for (int j = 0; j < HostScales.Length; j++)
                {
                    // A scale slot with no server configured stays empty and is not published.
                    if (HostScales[j] == null) continue;
                    string topic = String.Format("monitor/json/M/{0}/ScaleRealTime/{1}", MachineAttribute.MachineID, (int)HostScales[j].ScaleProperty.ScaleType);
                    MonitorJsonFormat.ScaleRealTime scalertm = new MonitorJsonFormat.ScaleRealTime();
                    //信号
                    scalertm.BucketNo = HostScales[j].ScaleProperty.TankNo;
                    scalertm.MaterialNo = HostScales[j].ScaleProperty.MaterialNo;
                    scalertm.MaterialName = HostScales[j].ScaleProperty.MaterialName;
                    // The suction flag comes from the scale's conduit state value and the alarm
                    // from its alarm state value. The other fields come from ScaleProperty.
                    scalertm.isSuction = HostScales[j].ConduitStateValue.Value;
                    scalertm.isDischarge = HostScales[j].ScaleProperty.Discharge;
                    scalertm.isMiddleDischarge = HostScales[j].ScaleProperty.MiddleDischarge;
                    scalertm.ScaleAlarm = HostScales[j].AlarmStateValue.Value;
                    // The numeric scale values are cast to decimal for the JSON model.
                    scalertm.SetValue = (decimal)HostScales[j].ScaleProperty.SetValue;
                    scalertm.ScaleValue = (decimal)HostScales[j].ScaleProperty.ScaleValue;
                    scalertm.MiddleScaleValue = (decimal)HostScales[j].ScaleProperty.MiddleScaleValue;
                    scalertm.TotalMeteringValue = (decimal)HostScales[j].ScaleProperty.TotalMeteringValue;
                    scalertm.BlowerState = HostScales[j].ScaleProperty.FanRun;
                    scalertm.DischargeValve = HostScales[j].ScaleProperty.DischargeValve;

                    string strSerialize = JsonConvert.SerializeObject(scalertm);
                    icmqttRealTime.Publish(topic, strSerialize, MqttQualityOfServiceLevel.AtMostOnce);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// 料仓原材料库存
        /// </summary>
        private void SendBucketStockList()
        {
            try
            {
                if (icmqttRealTime == null) return;
                string topic = String.Format("monitor/json/M/{0}/BucketStockList", MachineAttribute.MachineID);
                List<MonitorJsonFormat.BucketStockModel> arrStock = new List<MonitorJsonFormat.BucketStockModel>();
                // Enumerated under ListLock, which the load task holds while it fills the list.
                lock (MachineAttribute.ListLock)
                {
                    foreach (BucketStockModel bm in BucketStockModels)
                    {
                        arrStock.Add(new MonitorJsonFormat.BucketStockModel()
                        {
                            AreaNo = bm.AreaNo,
                            BucketNo = bm.BucketNo,
                            MaterialNo = bm.MaterialNo,
                            MaterialName = bm.MaterialName,
                            MaterialStock = bm.MaterialStock
                        });
                    }
                }
                // Serializing and publishing happen after the lock is released, so the loader
                // waits only while the list is copied.
                string strSerialize = JsonConvert.SerializeObject(arrStock);
                icmqttRealTime.Publish(topic, strSerialize, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// 发送报警内容
        /// </summary>
        private void SendAlarmList()
        {
            try
            {
                if (icmqttRealTime == null) return;
                string topic = String.Format("monitor/json/M/{0}/AlarmList", MachineAttribute.MachineID);
                List<MonitorJsonFormat.AlarmModel> arrStock = new List<MonitorJsonFormat.AlarmModel>();
                // Only the language code and description of each active alarm are sent.
                foreach (AlarmModel am in AlarmMsg.AlarmLists)
                {
                    arrStock.Add(new MonitorJsonFormat.AlarmModel()
                    {
                        LanguageCode = am.LanguageCode,
                        Description = am.Description,
                    });
                }
                string strSerialize = JsonConvert.SerializeObject(arrStock);
                icmqttRealTime.Publish(topic, strSerialize, MqttQualityOfServiceLevel.AtMostOnce);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }


        /// <summary>
        /// MQTT连接服务器
        /// </summary>
        private void icmqttSystem_Connected()
        {
            try
            {
                // Only logs the connection. Publishing does not wait for this event, because each
                // send checks only that the client exists.
                Log.GetIns().WriteReadmeLog(new List<string>() { "MQTT连接成功" }, Log.LogType.StationSys);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }

        /// <summary>
        /// MQTT连接服务器失败
        /// </summary>
        private void icmqttSystem_Disconnected()
        {
            try
            {
                // Only logs the disconnect. The send loop keeps running and keeps calling Publish.
                Log.GetIns().WriteReadmeLog(new List<string>() { "MQTT连接失败" }, Log.LogType.StationSys);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }
        #endregion

        #region 资源释放
        public override void Dispose()
        {
            try
            {
                // Each scale slot that was created releases its OPC resources, and empty slots are
                // skipped. The machine's OPC UA session is disposed after the scales.
                if (HostScales != null)
                {
                    for (int j = 0; j < HostScales.Count(); j++)
                    {
                        HostScales[j]?.OpcDispose();
                    }
                }
                if (MachineOpcuaSession != null)
                {
                    MachineOpcuaSession.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An exception from any step is logged, and the steps after it are skipped.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.StationSys);
            }
        }
        #endregion
    }
}

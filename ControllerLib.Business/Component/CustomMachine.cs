/*
 * Holds the shared base for a machine controller. It loads work orders and app settings from the
 * database, raises events for the UI, and writes records in the background. The constructor stores
 * the configuration and builds the work order list, the collections, the alarm helper and the
 * database objects, then loads the app configuration. GetWorkOrder turns the flat formula rows
 * from the database into a tree per work order: scale, then section, then material, plus a
 * discharge plan per section. Most public and protected members are empty virtual hooks that a
 * derived machine overrides. Database writes for state, batches, completions and alarms run on
 * BackgroundWorker threads so the caller returns at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Controller = ControllerDAL;
using ControllerModel;
using ControllerLib.Business.Convert;

using Common;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using ControllerLib.Business.Model;
using ControllerLib.Business.Enum;
using RedisService.DeviceItem;
using Newtonsoft.Json.Linq;
using System.Windows;
using NetRsDevice.Business;
using ICMQTT;
using PCManualScale.Business;
using NetRsDevice.Model;
using ControllerLib.Business.Component.AttributeNotify;
using System.Windows.Controls;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 机器共性
    /// </summary>
    public class CustomMachine
    {
        protected ArrayList arrLog;
        /// <summary>
        /// Set once in the constructor. Only the connstring and DBIP keys are read here, and they
        /// decide how every database object is built.
        /// </summary>
        protected Dictionary<string, string> systemConfig;
        public IOpcuaConfig OpcuaConfig;
        /// <summary>
        /// The database objects are all created in the constructor from the same connection
        /// settings. If the constructor throws before reaching them they stay null, and each helper
        /// that uses one then logs the resulting exception instead of writing.
        /// </summary>
        protected Controller.WorkOrder dboWorkOrder;
        protected Controller.BucketStock dboBucketStock;
        protected Controller.WeighingRecord dboWeighingRecord;
        protected Controller.SysAlarmLog dboSysAlarmLog;
        protected Controller.D_AppConfig dboAppConfig;
        protected Controller.D_Common dboCommon;
        protected Controller.D_OperationLog dboOperationLog;

        public ControllerLib.Business.Component.SystemState SystemState { get; set; }

        /// <summary>
        /// Used only by GetWorkOrder to turn the first table of the work order query into
        /// FormulaDetailModel items before they are regrouped.
        /// </summary>
        protected ConvertHelper<ControllerLib.Business.Model.FormulaDetailModel> chFormulaDetailModel = new ConvertHelper<ControllerLib.Business.Model.FormulaDetailModel>();

        /// <summary>
        /// Refilled by GetWorkOrder with one entry per distinct work order group. The constructor
        /// wires its delete-all and clear notifications so subscribers get a refresh.
        /// </summary>
        public PList<ControllerLib.Business.Model.WorkOrderModel> listWorkOrders { get; set; }
        public AsyncObservableCollection<ControllerLib.Business.Model.WorkOrderModel> ScheduleModels { get; }
        public AsyncObservableCollection<ControllerLib.Business.Model.BucketStockModel> BucketStockModels { get; }
        /// <summary>
        /// Given an empty FormulaDetailModels collection in the constructor, so it is non-null
        /// before any order is loaded.
        /// </summary>
        public ControllerLib.Business.Model.WorkOrderModel CurrentWorkOrder { get; set; }
        protected Dictionary<int, Dictionary<string, string>> AlarmLanguage { get; set; }
        public Dictionary<string, Hashtable> LanguageDic { get; set; }
        public AlarmNotify AlarmMsg { get; }

        public BeltingNotify BeltingRealTimeValue { get; set; }


        //称
        public ScaleChannel ScaleChannelController { get; set; }
        /// <summary>
        /// Sized in the constructor to the count of MachineAttribute.HostScaleType. This class only
        /// allocates the array, and every slot stays null until other code fills it.
        /// </summary>
        public ControllerLib.Business.Scales.ScaleEx[] HostScales { get; }
        public ControllerLib.Business.Scales.RubberScale RubberScale { get; set; }
        public ControllerLib.Business.Scales.MixerEx MixerMachine { get; set; }
        public ControllerLib.Business.Scales.MixerEx MixerMachine1 { get; set; }
        public ControllerLib.Business.Scales.MixerEx MixerMachine2 { get; set; }
        public ControllerLib.Business.Scales.RubberScaleScanEx RubberScaleScan { get; set; }
        public ControllerLib.Business.Scales.ManualScaleEx ManualScale { get; set; }



        //更改工单批次事件
        public event WorkOrderBatchEventArgs WorkOrderBatchChange;

        /// <summary>
        /// Raised through OnWorkOrderBatchChange with the order number and batch only.
        /// </summary>
        public delegate void WorkOrderBatchEventArgs(string WorkOrderNo, int Batch);
        //刷新显示工单列表
        public event CurrentWorkOrderChangeEventArgs RefreshWorkOrder;

        public delegate void CurrentWorkOrderChangeEventArgs(ControllerLib.Business.Model.WorkOrderModel CurrentWorkOrder);
        /// <summary>
        /// 手动秤名称和称重信息设定事件
        /// </summary>
        public event ScaleMeteringChangeEventArgs RefreshScaleMetering;

        /// <summary>
        /// Each pair carries an int key and a bool, passed through unchanged by
        /// OnRefreshScaleMetering.
        /// </summary>
        public delegate void ScaleMeteringChangeEventArgs(List<KeyValuePair<int, bool>> ScaleMetering);
        public event ManualWinEventArgs ManualWinShow;

        public delegate void ManualWinEventArgs(IOpcuaConfig OpcuaConfig, ScaleChannel ScaleChannelController);

        /// <summary>
        /// The whole body sits in one try block, so a failure at any step is logged and leaves a
        /// partly built object. For example, if the configuration lookup throws, the database
        /// fields and BeltingRealTimeValue stay null.
        /// </summary>
        public CustomMachine(Dictionary<string, string> systemConfig, List<Opc.Ua.Reference.Client.Device.Server> OpcServers, List<DeviceService> RedisServices,
            Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic)
        {
            try
            {
                this.systemConfig = systemConfig;
                this.LanguageDic = LanguageDic;
                listWorkOrders = new PList<ControllerLib.Business.Model.WorkOrderModel>();
                // Subscribed before any order is loaded, so the clears done by GetWorkOrder
                // already reach these handlers.
                listWorkOrders.OnDeleteALL += ListWorkOrders_OnDeleteALL;
                listWorkOrders.OnInsert += ListWorkOrders_OnInsert;
                listWorkOrders.OnClear += ListWorkOrders_OnClear;
                CurrentWorkOrder = new ControllerLib.Business.Model.WorkOrderModel();
                CurrentWorkOrder.FormulaDetailModels = new AsyncObservableCollection<ControllerLib.Business.Model.FormulaDetailModel>();
                this.AlarmLanguage = AlarmLanguage;
                SystemState = new SystemState();
                AlarmMsg = new AlarmNotify(AlarmLanguage, systemConfig);
                ScheduleModels = new AsyncObservableCollection<ControllerLib.Business.Model.WorkOrderModel>();
                BucketStockModels = new AsyncObservableCollection<ControllerLib.Business.Model.BucketStockModel>();

                // Only the array is made here, with one slot per configured host scale type.
                HostScales = new ScaleEx[MachineAttribute.HostScaleType.Count];

                //配置固定称链接，需配置RedisServices服务
                var Count = MachineAttribute.HostScaleType.Count(spl => spl.SamePipeline);
                if (Count > 0)
                {
                    if (RedisServices.Count > 0)
                        ScaleChannelController = new ScaleChannel(SystemState, RedisServices[0]);
                }

                // Both keys must be present. The connstring value is used as a format string
                // filled with DBIP and the number 15, and the same text is rebuilt for each
                // database object.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWorkOrder = new Controller.WorkOrder(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboWeighingRecord = new Controller.WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboSysAlarmLog = new Controller.SysAlarmLog(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboAppConfig = new Controller.D_AppConfig(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboCommon = new Controller.D_Common(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboBucketStock = new Controller.BucketStock(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboOperationLog = new Controller.D_OperationLog(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    dboWorkOrder = new Controller.WorkOrder();
                    dboWeighingRecord = new Controller.WeighingRecord();
                    dboSysAlarmLog = new Controller.SysAlarmLog();
                    dboAppConfig = new Controller.D_AppConfig();
                    dboCommon = new Controller.D_Common();
                    dboBucketStock = new Controller.BucketStock();
                    dboOperationLog = new Controller.D_OperationLog();
                }
                // Must run after dboAppConfig is assigned in either branch above, because it
                // queries through that object.
                GetAppConfigList();
                BeltingRealTimeValue = new BeltingNotify();
            }
            catch (Exception ex)
            {
                // Errors are swallowed after logging, so callers cannot tell that construction
                // failed except by finding null members.
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Empty in this class. A derived machine supplies its start-up steps by overriding it.
        /// </summary>
        public virtual void SystemStart()
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Only the alarm helper is told here. An override can switch other texts as well, and it
        /// should still call this one if alarm texts must follow the language.
        /// </summary>
        public virtual void ChangeLanguage()
        {
            try
            {
                if (AlarmMsg != null)
                {
                    AlarmMsg.ChangeLanguage();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Empty hook with only the logging wrapper. Overrides replace the whole body.
        /// </summary>
        public virtual void AM()
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Empty hook. Value is passed by the caller and not used in this class.
        /// </summary>
        public virtual void Pause(bool Value)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Restart(true) is what the delete-all handler calls once the work order list is empty. In
        /// this class it does nothing.
        /// </summary>
        public virtual void Restart(bool Stop = false)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        public virtual void OnManualShow()
        {
        }
        /// <summary>
        /// The base always reports success without touching the database.
        /// </summary>
        public virtual bool UpdateFormulaDetail(string strWorkOrderNO)
        {
            return true;
        }
        private void ListWorkOrders_OnInsert(object sender, NListEventArgs<ControllerLib.Business.Model.WorkOrderModel> e)
        {

        }
        /// <summary>
        /// Only restarts when the list is empty at the moment the handler runs. The refresh with
        /// null tells subscribers that no single order is current, whether or not a restart
        /// happened.
        /// </summary>
        private void ListWorkOrders_OnDeleteALL(object sender, EventArgs e)
        {
            try
            {
                if (listWorkOrders.Count == 0)
                {
                    Restart(true);
                }
                OnRefreshWorkOrder(null);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Raises the refresh with null, the same signal the delete-all handler sends, without
        /// restarting.
        /// </summary>
        private void ListWorkOrders_OnClear(object sender, EventArgs e)
        {
            try
            {
                OnRefreshWorkOrder(null);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        //工单结束
        public virtual void WorkOrderEnd(bool HostScale, string WorkOrderNo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 线长不满足启动条件，强制启动混炼机，不开启吹风
        /// </summary>
        /// <param name="MixingNo"></param>
        public virtual void MixerStart(int MixingNo = 0)
        {

        }
        /// <summary>
        /// Does nothing in this class. The default MixingNo of 0 matches MixerStart.
        /// </summary>
        public virtual void MixerReset(int MixingNo = 0)
        {

        }
        protected virtual void ProcessHostDischarge(string LineNo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// The base always allows the discharge, so returning false only comes from an override or
        /// from the catch path.
        /// </summary>
        protected virtual bool HostReadyDischargeJudge(bool SectionDischargeRemoteCall, bool RemoteCall)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                return false;
            }
        }
        protected virtual void OnMixerCallHost(string LineNo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// The base sets both out values to an empty order number and batch 0. Callers should treat
        /// that pair as no current order.
        /// </summary>
        public virtual void GetCurrentWorkOrder(out string WorkOrderNo, out int CurrentBatch)
        {
            WorkOrderNo = "";
            CurrentBatch = 0;
        }
        /// <summary>
        /// 公共部分，需要再重写
        /// </summary>
        /// <param name="WorkOrderEnd"></param>
        /// <param name="EndBatch"></param>
        /// <returns></returns>
        public virtual int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch = 0)
        {
            return 0;
        }
        public virtual void UpdateWorkOrder(string WorkOrder, int Batch)
        {

        }
        public virtual void UpdateWorkOrderSchedule()
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        public virtual void UpdateBucketStockList()
        {

        }
        /// <summary>
        /// The base always allows jumping the queue and reports an empty jump order number. An
        /// override that restricts jumps must change both members together.
        /// </summary>
        public virtual bool CanJumpOrderQueue()
        {
            return true;
        }
        public virtual string GetJumpWorkOrderNo()
        {
            return "";
        }
        public virtual void UpdateJumpState(string WorkOrderNo, string jWorkOrderNo)
        {

        }
        /// <summary>
        /// IsHost is accepted for overrides but not passed to subscribers. A handler that throws is
        /// logged here and not passed back to the caller.
        /// </summary>
        protected virtual void OnWorkOrderBatchChange(string WorkOrderNo, int Batch, bool IsHost = true)
        {
            try
            {
                WorkOrderBatchChange?.Invoke(WorkOrderNo, Batch);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Subscriber exceptions are caught and logged, so one failing UI handler does not break
        /// the caller.
        /// </summary>
        protected void OnRefreshWorkOrder(ControllerLib.Business.Model.WorkOrderModel WorkOrder)
        {
            try
            {
                RefreshWorkOrder?.Invoke(WorkOrder);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// There is no try block here, unlike OnRefreshWorkOrder, so an exception from a subscriber
        /// reaches the caller.
        /// </summary>
        protected void OnRefreshScaleMetering(List<KeyValuePair<int, bool>> ScaleMetering)
        {
            if (RefreshScaleMetering != null)
                RefreshScaleMetering.Invoke(ScaleMetering);
        }
        /// <summary>
        /// Passes the caller's values, not the fields of the same names. The caller decides which
        /// config and channel the window gets.
        /// </summary>
        protected void OnManualWinShow(IOpcuaConfig OpcuaConfig, ScaleChannel ScaleChannelController)
        {
            if (ManualWinShow != null)
                ManualWinShow.Invoke(OpcuaConfig, ScaleChannelController);
        }
        /// <summary>
        /// Fills the shared MachineAttribute.AppConfigList from the app config table. It runs once
        /// from the constructor.
        /// </summary>
        private void GetAppConfigList()
        {
            try
            {
                DataTable dt = dboAppConfig.GetAppConfig("");
                // The list is replaced before any row is read. If a row fails, for example a
                // non-numeric id that int.Parse rejects, the rows read so far stay and the rest
                // are skipped. If dboAppConfig is null, the list stays empty.
                MachineAttribute.AppConfigList = new List<ControllerModel.AppConfigModel>();
                AppConfigModel model;
                foreach (DataRow dr in dt.Rows)
                {
                    model = new AppConfigModel();
                    model.id = int.Parse(dr["id"].ToString());
                    model.GroupCode = dr["GroupCode"].ToString();
                    model.ConfigItem = dr["ConfigItem"].ToString();
                    model.ConfigTitle = dr["ConfigTitle"].ToString();
                    model.ConfigValue = dr["ConfigValue"].ToString();
                    model.SerialNumber = dr["SerialNumber"].ToString();
                    model.LanguageWordCode = dr["LanguageWordCode"].ToString();
                    MachineAttribute.AppConfigList.Add(model);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Returns true when at least one work order group was built, or at once when a multi-line
        /// machine is initialising. It returns false on no data or on an exception, and an
        /// exception can leave listWorkOrders partly filled.
        /// </summary>
        protected bool GetWorkOrder(string[] Lines, bool isInit= true)
        {
            var Tag = false;
           
            try
            {
                // On init the old orders are removed first, so the list only holds what this call
                // loads.
                if (isInit)
                listWorkOrders.Clear();
                // With more than one configured line, an init call stops after clearing and
                // reports success without querying. Loading for those lines needs a call with
                // isInit set to false.
                if (MachineAttribute.Lines.Count() > 1 && isInit)
                {
                    return true;
                }
                // Only the first table of the returned DataSet is used. A null or empty result
                // skips straight to returning false.
                DataSet dataSet = dboWorkOrder.GetWorkOrder(Lines, MachineAttribute.MachineID);

                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    List<ControllerLib.Business.Model.FormulaDetailModel>   FormulaDetailModels = chFormulaDetailModel.ConvertToList(dataSet.Tables[0]);

                    // One work order is built per distinct combination of line, BU code, order
                    // number, batch, current batch, formula number and formula name. Two rows that
                    // differ only in formula name therefore produce two orders.
                    var dbLine = FormulaDetailModels.GroupBy(lw => new { lw.LineNo, lw.BU_Code, lw.WorkOrderNo, lw.Batch, lw.CurrentBatch, lw.FormulaNo, lw.FormulaName });

                    foreach (var LinesDetail in dbLine)
                    {
                        ControllerLib.Business.Model.WorkOrderModel WorkOrder = new ControllerLib.Business.Model.WorkOrderModel();
                        WorkOrder.ScaleFormulaModels = new List<ControllerLib.Business.Model.ScaleFormulaModel>();
                        WorkOrder.SectionDischarges = new List<ControllerLib.Business.Model.SectionDischargeModel>();
                        WorkOrder.BU_Code = LinesDetail.Key.BU_Code;
                        WorkOrder.LineNo = LinesDetail.Key.LineNo;
                        WorkOrder.WorkOrderNo = LinesDetail.Key.WorkOrderNo;
                        WorkOrder.FormulaNo = LinesDetail.Key.FormulaNo;
                        WorkOrder.FormulaName = LinesDetail.Key.FormulaName;
                        // Both TargetBatch and Batch take the same grouped Batch value, and
                        // CurrentBatch is kept apart.
                        WorkOrder.TargetBatch = LinesDetail.Key.Batch;
                        WorkOrder.Batch = LinesDetail.Key.Batch;
                        WorkOrder.CurrentBatch = LinesDetail.Key.CurrentBatch;
                        // The order is added to the list before its scale and discharge data are
                        // filled in, so an insert subscriber sees it still empty.
                        listWorkOrders.Add(WorkOrder);

                        // Every scale number in the group gets a ScaleFormulaModel, including
                        // numbers of 0 or below, which the discharge plan further down leaves out.
                        var dbScale = LinesDetail.ToList().GroupBy(ft => new { ft.ScaleNo });


                        foreach (var ScaleDetail in dbScale)
                        {
                            ControllerLib.Business.Model.ScaleFormulaModel ScaleFormula = new ControllerLib.Business.Model.ScaleFormulaModel();
                            ScaleFormula.Batch = WorkOrder.Batch;
                            ScaleFormula.CurrentBatch = WorkOrder.CurrentBatch;
                            ScaleFormula.TargetBatch = WorkOrder.TargetBatch;
                            // The raw scale number is cast straight to ScaleTypeEnum, so numbers
                            // must match the enum values.
                            ScaleFormula.ScaleType = (ScaleTypeEnum)(ScaleDetail.Key.ScaleNo);
                            ScaleFormula.SectionFormulaModels = new List<ControllerLib.Business.Model.SectionFormulaModel>();
                            // Grouping on both Section and Interval means one section with two
                            // interval values yields two SectionFormulaModel entries. The OrderBy
                            // below keeps them in ascending section order.
                            var dbSection = ScaleDetail.ToList().GroupBy(se => new { se.Section, se.Interval });
                            foreach (var SectionDetail in dbSection.OrderBy(se => se.Key.Section))
                            {
                                ControllerLib.Business.Model.SectionFormulaModel SectionFormula = new ControllerLib.Business.Model.SectionFormulaModel();
                                SectionFormula.WorkOrderNo = WorkOrder.WorkOrderNo;
                                SectionFormula.FormulaNo = WorkOrder.FormulaNo;
                                SectionFormula.FormulaName = WorkOrder.FormulaName;
                                SectionFormula.Batch = WorkOrder.Batch;
                                SectionFormula.CurrentBatch = WorkOrder.CurrentBatch;
                                SectionFormula.Section = SectionDetail.Key.Section;
                                SectionFormula.Interval = SectionDetail.Key.Interval;
                                SectionFormula.FormulaDetailModels = new List<ControllerLib.Business.Model.FormulaDetailModel>();
                                foreach (var Detail in SectionDetail.ToList())
                                {
                                    ControllerLib.Business.Model.FormulaDetailModel FormulaDetail = new ControllerLib.Business.Model.FormulaDetailModel();
                                    FormulaDetail.MaterialNo = Detail.MaterialNo;
                                    FormulaDetail.MaterialName = Detail.MaterialName;
                                    FormulaDetail.MaterialType = Detail.MaterialType;
                                    FormulaDetail.AreaNo = Detail.AreaNo;
                                    FormulaDetail.BarrelNo = Detail.BarrelNo;
                                    FormulaDetail.Batch = Detail.Batch;
                                    FormulaDetail.ConduitNo = Detail.ConduitNo;
                                    FormulaDetail.ChannelNo = Detail.ChannelNo;
                                    FormulaDetail.CurrentBatch = Detail.CurrentBatch;
                                    FormulaDetail.BucketChannel = Detail.BucketChannel;
                                    FormulaDetail.SharedPipeline = Detail.SharedPipeline;
                                    FormulaDetail.BucketChannelNO = Detail.BucketChannelNO;
                                    FormulaDetail.ScaleNo = Detail.ScaleNo;
                                    FormulaDetail.LineNo = Detail.LineNo;
                                    FormulaDetail.Section = Detail.Section;
                                    FormulaDetail.SetValue = Detail.SetValue;
                                    // The stored tolerances are offsets and become absolute
                                    // thresholds below the set value, floored at 0. For example,
                                    // SetValue 10 with Speed 2 gives 8, while Speed 12 gives 0
                                    // instead of -2.
                                    FormulaDetail.Speed = Detail.SetValue - Detail.Speed > 0 ? (Detail.SetValue - Detail.Speed) : 0;
                                    FormulaDetail.Drop = Detail.SetValue - Detail.Drop > 0 ? (Detail.SetValue - Detail.Drop) : 0;
                                    FormulaDetail.StopValue = Detail.SetValue - Detail.StopValue > 0 ? (Detail.SetValue - Detail.StopValue) : 0;
                                    // The upper limit is the only threshold added to the set value
                                    // and not floored. SetValue 10 with OverproofUp 0.5 gives
                                    // 10.5.
                                    FormulaDetail.OverproofUp = Detail.SetValue + Detail.OverproofUp;
                                    FormulaDetail.OverproofDown = Detail.SetValue - Detail.OverproofDown > 0 ? (Detail.SetValue - Detail.OverproofDown) : 0;
                                    FormulaDetail.Inch = Detail.SetValue - Detail.Inch > 0 ? (Detail.SetValue - Detail.Inch) : 0;
                                    FormulaDetail.WorkOrderNo = Detail.WorkOrderNo;
                                    FormulaDetail.Sequence = Detail.Sequence;
                                    FormulaDetail.BucketNo = Detail.BucketNo;
                                    FormulaDetail.BucketGroupNo = Detail.BucketGroupNo;
                                    SectionFormula.FormulaDetailModels.Add(FormulaDetail);
                                }
                                ScaleFormula.SectionFormulaModels.Add(SectionFormula);
                            }
                            WorkOrder.ScaleFormulaModels.Add(ScaleFormula);
                        }

                        // A discharge plan is only built when the order has rows with a scale
                        // number above 0. Otherwise SectionDischarges stays an empty list.
                        if (LinesDetail.ToList().Where(sn => sn.ScaleNo > 0).Count() > 0)
                        {
                            // The plan has one entry per section in ascending order, built only
                            // from rows whose scale number is above 0.
                            var dbSectionDischarge = LinesDetail.ToList().Where(sn => sn.ScaleNo > 0).GroupBy(ft => new { ft.Section }).OrderBy(k => k.Key.Section);
                            //创建排放序列
                            foreach (var Section in dbSectionDischarge)
                            {
                                var SectionDischarge = new ControllerLib.Business.Model.SectionDischargeModel();
                                var dbSectionScaleNo = Section.ToList().GroupBy(ft => new { ft.ScaleNo });
                                SectionDischarge.WorkOrderNo = WorkOrder.WorkOrderNo;
                                SectionDischarge.Batch = WorkOrder.Batch;
                                SectionDischarge.CurrentBatch = WorkOrder.CurrentBatch;
                                SectionDischarge.FormulaNo = WorkOrder.FormulaNo;
                                // Every section starts as waiting, with one ScaleDischargeModel
                                // per distinct scale number found in that section.
                                SectionDischarge.SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge;
                                SectionDischarge.Section = Section.Key.Section;
                                SectionDischarge.ScaleDischarges = new List<ScaleDischargeModel>();
                                foreach (var SectionScaleNo in dbSectionScaleNo)
                                {
                                    SectionDischarge.ScaleDischarges.Add(new ScaleDischargeModel() { ScaleType = (ScaleTypeEnum)SectionScaleNo.Key.ScaleNo });
                                }
                                WorkOrder.SectionDischarges.Add(SectionDischarge);
                            }
                        }
                        // Set once any group is processed, so one loaded order is enough for a
                        // true result.
                        Tag = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
            return Tag;
        }
        /// <summary>
        /// The state write runs on a background thread and this method returns at once. Database
        /// errors are logged inside DoWork, so the completed handler always runs and refreshes the
        /// schedule even after a failed write.
        /// </summary>
        protected void OnUpdateWorkOrderState(string WorkOrderNo, int OrderState)
        {
            try
            {
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderState(WorkOrderNo, OrderState);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                        }

                    };
                    // RunWorkerCompleted fires only after DoWork finishes, so the schedule refresh
                    // always follows the state update.
                    backgroundWorker.RunWorkerCompleted += (send, args) =>
                    {
                        UpdateWorkOrderSchedule();
                        backgroundWorker.Dispose();
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Runs the completion insert in the background and logs errors there. There is no
        /// follow-up refresh, unlike the work order state and batch updates.
        /// </summary>
        protected void AddWorkOrderCompletion(ControllerModel.WorkOrderCompletionModel workOrderCompletionModel)
        {
            try
            {
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboWeighingRecord.AddWorkOrderCompletion(workOrderCompletionModel);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                        }

                    };
                    backgroundWorker.RunWorkerCompleted += (send, args) =>
                    {
                        backgroundWorker.Dispose();
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Same pattern as OnUpdateWorkOrderState: the finished batch is written off the caller's
        /// thread, then UpdateWorkOrderSchedule runs once the write has ended or failed.
        /// </summary>
        protected void UpdateWorkOrderFinishBatch(string WorkOrderNo, int Batch)
        {
            try
            {
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderFinishBatch(WorkOrderNo, Batch);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                        }

                    };
                    backgroundWorker.RunWorkerCompleted += (send, args) =>
                    {
                        UpdateWorkOrderSchedule();
                        backgroundWorker.Dispose();
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Alarm rows are written in the background without waiting. A failed insert is only
        /// logged, so the caller never learns that the alarm was not stored.
        /// </summary>
        protected void AddMachineAlarm(SysAlarmModel AlarmModel)
        {
            try
            {

                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboSysAlarmLog.AddAlarmLog(AlarmModel);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                        }

                    };
                    backgroundWorker.RunWorkerCompleted += (send, args) =>
                    {
                        backgroundWorker.Dispose();
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Unlike the other writers, this runs on the caller's thread. One shared header with
        /// operator, form, type and local time goes with the whole list to AddOperationLogs.
        /// </summary>
        public void AddOperationLogs(string UserName,string OperatingForm, string  OperatingType, List<OperationLog> listOper)
        {
            try
            {

                OperationLog Model = new OperationLog();
                Model.OperatingForm = OperatingForm;
                Model.OperatingType = OperatingType;
                Model.Operator = UserName;
                Model.OperatingTime = DateTime.Now;
                dboOperationLog.AddOperationLogs(listOper, Model);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Empty in this class. It is declared virtual so a derived machine can release its own
        /// devices, and this class implements no dispose interface.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }


}

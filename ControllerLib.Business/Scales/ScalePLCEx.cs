/*
 * Drives one scale's PLC exchange through an OPC UA client session. The constructor opens the
 * session, and once it reports connection the Formula_A, Formula_B and ConduitWeighing item groups
 * are built from the server's group definitions. FormulaWrite copies every formula detail in
 * MeasuringSections into the A or B group, chosen by the work order's line, and writes that group
 * asynchronously. GetDataUpload reads the ConduitWeighing group the same way. Each direction has a
 * busy flag and a countdown: the flag turns away overlapping requests, and the completion handler
 * or the countdown's expiry re-opens it and, on failure or timeout, starts the whole write or read
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ControllerLib.Business.Model;
using Common;
using System.Collections;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// Extends ScaleEx with PLC formula download and weighing readback, using CurrentWorkOrder,
    /// ScaleProperty, MeasuringSections and arrLog inherited from it.
    /// </summary>
    public class ScalePLCEx : ScaleEx
    {
        /// <summary>
        /// Connection configuration handed to whichever session type the constructor creates.
        /// </summary>
        private IOpcuaConfig OPCConfig { get; set; }

        /// <summary>
        /// Server description: its CommType picks the session type, and its Groups list supplies
        /// the group definitions that are looked up by name.
        /// </summary>
        protected Opc.Ua.Reference.Client.Device.Server OpcServer { get; set; }

        /// <summary>
        /// Session that raises ConnectComplete and creates every item group used in this class; the
        /// constructor sets it once.
        /// </summary>
        protected IOpcuaSession OpcuaSession;

        private IOpcuaSubscription OpcuaHandshakeScalesSubscription;

        /// <summary>
        /// Group built from the server definition named Formula_A; FormulaWrite fills and writes it
        /// when the work order's LineNo is "A".
        /// </summary>
        private IOpcuaGroup OpcuaGroupFormula_A;

        /// <summary>
        /// Group built from the Formula_B definition; FormulaWrite uses it for every LineNo value
        /// other than "A".
        /// </summary>
        private IOpcuaGroup OpcuaGroupFormula_B;

        /// <summary>
        /// Countdown started just before each formula write; if it expires first,
        /// DountdownFormula_TimeElapsedComplete retries the write.
        /// </summary>
        private Dountdown DountdownFormula;

        /// <summary>
        /// Group built from the ConduitWeighing definition, read in full by GetWeighing.
        /// </summary>
        private IOpcuaGroup OpcuaGroupDataUpload;

        /// <summary>
        /// Countdown started before each weighing read; on expiry
        /// DountdownWeighing_TimeElapsedComplete retries the read.
        /// </summary>
        protected Dountdown DountdownWeighing;

        //定义全局传输锁，传输中不在发送新信号
        private bool isFormulaWrite = true; 

        /// <summary>
        /// True while no weighing read is outstanding. The task in GetWeighing clears it, and the
        /// read-complete handler, the weighing timeout handler and ResetDispose set it back.
        /// </summary>
        protected bool isWeighingRead = true;

        /// <summary>
        /// Creates and opens the session. Group setup waits for ConnectComplete, so no item group
        /// exists until the session reports back. An exception is logged and construction still
        /// finishes, possibly without a session.
        /// </summary>
        public ScalePLCEx(WorkOrderModel CurrentWorkOrder, Dictionary<string, string> systemConfig, ScaleAttribute ScaleProperty, IOpcuaConfig OPCConfig, Opc.Ua.Reference.Client.Device.Server OpcServer)
            : base(CurrentWorkOrder, systemConfig, ScaleProperty, OPCConfig, OpcServer)
        {
            try
            {
                this.OpcServer = OpcServer;

                this.OPCConfig = OPCConfig;

                // CommType 0 or any value of 10 and above selects ZJSession; every other value
                // selects OpcuaSession, which also receives the scale type's name. For example,
                // CommType 3 gives OpcuaSession and CommType 12 gives ZJSession.
                if (OpcServer.CommType == 0 || OpcServer.CommType >= 10)
                {
                    OpcuaSession = new ZJSession(OPCConfig, OpcServer);

                    // The handler is attached before Create, so a connection reported while Create
                    // is still running reaches it.
                    OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;

                    OpcuaSession.Create();
                }
                else
                {
                    OpcuaSession = new OpcuaSession(OPCConfig, OpcServer, this.ScaleProperty.ScaleType.ToString());

                    OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;

                    OpcuaSession.Create();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Runs on each ConnectComplete whatever Status says, creating the formula groups first and
        /// then the weighing group. Both init methods catch their own exceptions, so a failure in
        /// InitLoadFormula does not stop InitLoadDataUpload.
        /// </summary>
        protected virtual void OpcuaSession_ConnectComplete(bool Status)
        {
            try
            {
                //初始加载配方
                InitLoadFormula();

                //初始加载称量数据点
                InitLoadDataUpload();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        #region 配方下载
        /// <summary>
        /// Finds the Formula_A and Formula_B definitions by name and creates a group for each. Both
        /// groups share one write-complete handler. An exception partway through leaves the later
        /// fields unassigned and is only logged.
        /// </summary>
        private void InitLoadFormula()
        {
            try
            {
                OpcuaGroupFormula_A = OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "Formula_A").FirstOrDefault());

                OpcuaGroupFormula_A.AsyncWriteComplete += OpcuaGroupFormula_AsyncWriteComplete;

                OpcuaGroupFormula_B = OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "Formula_B").FirstOrDefault());

                OpcuaGroupFormula_B.AsyncWriteComplete += OpcuaGroupFormula_AsyncWriteComplete;


                // One countdown serves both lines, because isFormulaWrite lets only one formula
                // write through at a time.
                DountdownFormula = new Dountdown(5);

                DountdownFormula.TimeElapsedComplete += new ReceiveEvent.DountdownEventArgs(DountdownFormula_TimeElapsedComplete);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Fills the chosen line's group from MeasuringSections, then starts an asynchronous write
        /// of the whole group. Values are assigned on the caller's thread; only the write itself
        /// runs on a task. A call that arrives while isFormulaWrite is false is logged and dropped.
        /// </summary>
        public override void FormulaWrite()
        {
            try
            {

                if (!isFormulaWrite)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入配方过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                    return;
                }


                // Any LineNo other than "A" selects the B group. The task below uses the same
                // test, so the group that is filled is also the group that is written.
                int iLineNo = 0; //磅秤产线 0 A线 1 B线
                short iRequest = 0; //生产请求
                int iResponse = 0; //PLC应答

                if (CurrentWorkOrder.LineNo != "A")
                {
                    iLineNo = 1;
                }

                //判断是否为PC写入，iRequest=0

                //配方写入的同时，会检查此数值是否为0，如果不是0时会当作错误尝试写入。

                //下标0位置的周期通知用于判断系统是否正常。如果正常则重新发送CycleNotification；PLC编辑画面监控连接异常时对连接状态进行标志化。

                //通知方向： PC → PLC

                foreach (Item PLCNode in iLineNo == 0 ? OpcuaGroupFormula_A.Items : OpcuaGroupFormula_B.Items)
                {
                    // Every item in the group with Byte 1 gets the short 0, and every item with
                    // Byte 2 gets the int 0, both with WritePriority 1. Parameter items are
                    // included, so a slot with Byte 1 or 2 that no formula detail matches below is
                    // sent as 0. Items with any other Byte keep what they held.
                    switch (PLCNode.Byte)
                    {
                        case 1:
                            PLCNode.Value = iRequest;
                            PLCNode.WritePriority = 1;
                            break;
                        case 2:
                            PLCNode.Value = iResponse;
                            PLCNode.WritePriority = 1;
                            break;
                    }
                }

                // With MeasuringSections null, only the zeroed values set above are written.
                if (MeasuringSections != null)
                {


                    //配方写入后，由PLC返回接收请求应答。（应答代码1～255，0是无应答）

                    //　23 生产开始
                    //　11 配方写入请求
                    //　22 写入完成
                    //　66 NG
                    //　77 换料,更换工单时的配方下载完成
                    foreach (SectionFormulaModel MeasuringSectionItem in MeasuringSections)
                    {
                        //出来PC前置机，依次检查。如果所有的切出原料全部写入，则解除PC写入中标志。
                        foreach (FormulaDetailModel CurrentFormula in MeasuringSectionItem.FormulaDetailModels.OrderBy(s => s.Sequence))
                        {

                            //配方下载，开始时间取系统当前时间
                            CurrentFormula.StartTime = DateTime.Now;

                            //3.通道（1～60）
                            foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "Channel"))
                            {

                                // A detail is matched to an item whose Type equals the section's
                                // text, whose Name is the parameter and whose ServerHandle equals
                                // the detail's Sequence. The break means only the first match is
                                // set. Byte 1 marks a short slot; any other Byte value gets an
                                // int.
                                if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                {
                                    if (PLCNode.Byte == 1)
                                    {
                                        PLCNode.Value = (short)CurrentFormula.ChannelNo;
                                    }
                                    else
                                    {
                                        PLCNode.Value = CurrentFormula.ChannelNo;
                                    }

                                    break;
                                }
                            }

                            //4.料桶（1～8）
                            if (!ScaleProperty.BlankingWay)
                            {
                                // Bucket numbers are sent only when BlankingWay is false, and Inch
                                // only when it is true. In each mode, this detail leaves the other
                                // parameter's items untouched.
                                foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "Bucket"))
                                {

                                    if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                    {

                                        if (PLCNode.Byte == 1)
                                        {
                                            PLCNode.Value = (short)CurrentFormula.BarrelNo;
                                        }
                                        else
                                        {
                                            PLCNode.Value = CurrentFormula.BarrelNo;
                                        }
                                        break;
                                    }
                                }
                            }


                            //6.目标值（1～300kg）
                            foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "SetValue"))
                            {
                                if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                {

                                    if (PLCNode.Byte == 1)
                                    {
                                        // Converts to fixed point by multiplying by
                                        // 10^DecimalDigit and flooring. For example, SetValue
                                        // 12.345 with DecimalDigit 2 gives 1234.5, sent as 1234. A
                                        // decimal outside the short or int range throws
                                        // OverflowException; the outer catch logs it, and the
                                        // write is then never started, so isFormulaWrite stays
                                        // true.
                                        PLCNode.Value = (short)Math.Floor(CurrentFormula.SetValue * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    else
                                    {
                                        PLCNode.Value = (int)Math.Floor(CurrentFormula.SetValue * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    break;
                                }
                            }

                            //7.速度（1～99）
                            foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "Speed"))
                            {

                                if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                {
                                    if (PLCNode.Byte == 1)
                                    {
                                        // Same scaling as SetValue: Speed 1.5 with DecimalDigit 1
                                        // gives 15.
                                        PLCNode.Value = (short)Math.Floor(CurrentFormula.Speed * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    else
                                    {
                                        PLCNode.Value = (int)Math.Floor(CurrentFormula.Speed * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    break;
                                }
                            }

                            //8.落差（0～3kg）
                            foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "Drop"))
                            {

                                if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                {
                                    if (PLCNode.Byte == 1)
                                    {
                                        // Precision below the scale's digits is cut, not rounded:
                                        // Drop 0.25 with DecimalDigit 1 gives 2.5, sent as 2.
                                        PLCNode.Value = (short)Math.Floor(CurrentFormula.Drop * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    else
                                    {
                                        PLCNode.Value = (int)Math.Floor(CurrentFormula.Drop * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    break;
                                }
                            }

                            //9.停止重量（0～10kg）
                            foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "Stop"))
                            {

                                if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                {
                                    if (PLCNode.Byte == 1)
                                    {
                                        // Math.Floor moves negative values away from zero: a
                                        // StopValue of -0.25 with one digit gives -2.5, sent as
                                        // -3.
                                        PLCNode.Value = (short)Math.Floor(CurrentFormula.StopValue * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    else
                                    {
                                        PLCNode.Value = (int)Math.Floor(CurrentFormula.StopValue * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    break;
                                }
                            }

                            //10.允差下限值（0～10kg）
                            foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "OverproofDown"))
                            {

                                if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                {

                                    if (PLCNode.Byte == 1)
                                    {
                                        PLCNode.Value = (short)Math.Floor(CurrentFormula.OverproofDown * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    else
                                    {
                                        PLCNode.Value = (int)Math.Floor(CurrentFormula.OverproofDown * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    break;
                                }
                            }

                            //11.允差上限值（0～10kg）
                            foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "OverproofUp"))
                            {
                                if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                {
                                    if (PLCNode.Byte == 1)
                                    {
                                        PLCNode.Value = (short)Math.Floor(CurrentFormula.OverproofUp * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    else
                                    {
                                        PLCNode.Value = (int)Math.Floor(CurrentFormula.OverproofUp * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                    }
                                    break;
                                }
                            }

                            //	12.寸动单位(0.0 0.1 0.2kg)
                            if (ScaleProperty.BlankingWay)
                            {
                                foreach (Item PLCNode in (iLineNo == 0 ? OpcuaGroupFormula_A : OpcuaGroupFormula_B).Items.Where(t => t.Type == MeasuringSectionItem.Section.ToString() && t.Name == "Inch"))
                                {
                                    if (CurrentFormula.Sequence == PLCNode.ServerHandle)
                                    {
                                        if (PLCNode.Byte == 1)
                                        {
                                            // Same floor scaling: with DecimalDigit 1, an Inch of
                                            // 0.2 becomes 2.
                                            PLCNode.Value = (short)Math.Floor(CurrentFormula.Inch * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                        }
                                        else
                                        {
                                            PLCNode.Value = (int)Math.Floor(CurrentFormula.Inch * (decimal)(Math.Pow(10, ScaleProperty.DecimalDigit)));
                                        }
                                        break;
                                    }
                                }


                            }

                            // One log entry per formula detail, written after its values are
                            // assigned. The placeholders run out of order ({12} is the sequence,
                            // {15} the bucket channel), and BucketNo and BarrelNo are joined into
                            // one argument.
                            arrLog = new ArrayList();
                            arrLog.Add(string.Format("磅秤:{0},下料顺序号：{12},共管:{14},桶管道号{15},管道号:{1},设置值:{2}，一段变速:{3},落差:{4}，停止重量:{5},允差下限:{6},允差上限:{7},寸动:{13},原料区号:{8},桶号:{9},工单编号:{10},批次:{11} send",
                            ScaleProperty.ScaleType.ToString(), CurrentFormula.ConduitNo, CurrentFormula.SetValue, CurrentFormula.Speed, CurrentFormula.Drop,
                            CurrentFormula.StopValue, CurrentFormula.OverproofDown, CurrentFormula.OverproofUp, CurrentFormula.AreaNo,
                            CurrentFormula.BucketNo + "PLC:" + CurrentFormula.BarrelNo, MeasuringSectionItem.WorkOrderNo,
                            MeasuringSectionItem.CurrentBatch, CurrentFormula.Sequence, CurrentFormula.Inch, CurrentFormula.SharedPipeline, CurrentFormula.BucketChannelNO));

                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.WARN, ScaleProperty.ScaleType.ToString());

                        }

                    }
                }

                //16.生产请求信号（请求）
                //PC程序写入配方时要设定为ON,但配方写入时，写入完成时要返回数值，所以需要放在下方操作。


                // The busy flag is cleared before the task starts. A second call that arrives
                // while this write is still in flight is turned away by the check at the top of
                // FormulaWrite. Only the completion handler, the timeout handler or ResetDispose
                // set the flag back.
                isFormulaWrite = false;
                // The write runs on a task. If AsyncWrite throws, the countdown already started is
                // what later re-opens the flag and retries.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始写入配方数据");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());

                        // Started before AsyncWrite, so a write that never reports completion
                        // still ends in the timeout handler.
                        DountdownFormula.Start();

                        //生产AB线区别
                        if (CurrentWorkOrder.LineNo == "A")
                        {
                            OpcuaGroupFormula_A.AsyncWrite(OpcuaGroupFormula_A.Items.ToArray(), 0);
                        }
                        else
                        {
                            OpcuaGroupFormula_B.AsyncWrite(OpcuaGroupFormula_B.Items.ToArray(), 0);
                        }

                        // Logged as soon as the write has been issued; the write's result comes
                        // through the AsyncWriteComplete handler below.
                        arrLog = new ArrayList();
                        arrLog.Add("写入配方数据结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Handles the write result for either line. A result with any item's ResultID false logs
        /// every item's NodeId and StatusCode and reruns FormulaWrite. That rerun rebuilds all
        /// values from MeasuringSections and stamps a new StartTime on each detail.
        /// </summary>
        private void OpcuaGroupFormula_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The flag must be re-opened before the retry below, or FormulaWrite's guard would
                // drop it. Stopping the countdown keeps the timeout handler from starting a second
                // retry for the same write.
                isFormulaWrite = true;
                DountdownFormula.Stop();

                //检查写入返回状态
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("配方写入成功,开始获取配方下载 PLC Request OFF,产线编号{0}",CurrentWorkOrder.LineNo));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                }
                else
                {
                    //重写写入配方
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入配方详细资料失败,重写写配方");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());


                    arrLog = new ArrayList();
                    foreach (Item itemValue in ItemValues)
                    {
                        arrLog.Add(string.Format("{0},{1}", itemValue.NodeId, itemValue.StatusCode));
                    }

                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.ERROR, ScaleProperty.ScaleType.ToString());

                    FormulaWrite();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Timeout path: re-opens the flag first so that the FormulaWrite call below passes its
        /// guard, then reruns the whole formula fill and write.
        /// </summary>
        private void DountdownFormula_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                isFormulaWrite = true;
                //重写写入配方
                arrLog = new ArrayList();
                arrLog.Add("PC 写入配方详细资料失败,重写写配方,写入超时");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                FormulaWrite();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }

        }

        /// <summary>
        /// Empty virtual hook: it does nothing in this class, and an override supplies any
        /// behaviour.
        /// </summary>
        protected virtual void ONFormulaWriteComplete()
        {

        }

        #endregion

        #region 配方下载完成、称量数据上传（称量纪录），

        /// <summary>
        /// Creates the ConduitWeighing group and its countdown. It follows the pattern of
        /// InitLoadFormula, with a read-complete handler in place of a write-complete one.
        /// </summary>
        private void InitLoadDataUpload()
        {
            try
            {
                OpcuaGroupDataUpload = OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "ConduitWeighing").FirstOrDefault());

                OpcuaGroupDataUpload.AsyncReadComplete += OpcuaGroupDataUpload_AsyncReadComplete;

                DountdownWeighing = new Dountdown(5);

                DountdownWeighing.TimeElapsedComplete += new ReceiveEvent.DountdownEventArgs(DountdownWeighing_TimeElapsedComplete);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Clears the scale's tank, material and set-value fields before asking for a new reading,
        /// so they don't carry over. The read is asynchronous, so this returns before any weight
        /// arrives.
        /// </summary>
        protected virtual void GetDataUpload()
        {
            try
            {
                ScaleProperty.TankNo = "";
                ScaleProperty.MaterialNo = "";
                ScaleProperty.MaterialName = "";
                ScaleProperty.SetValue = 0;

                //读取称量数据
                GetWeighing();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Starts one asynchronous read of every ConduitWeighing item, unless isWeighingRead shows
        /// that a read is still outstanding.
        /// </summary>
        private void GetWeighing()
        {
            try
            {
                if (!isWeighingRead)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("读取称量数据过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                    return;
                }

                // The task is created and then started explicitly. Its body, not this method,
                // clears isWeighingRead, so the flag changes only once the task runs.
                Task Taskw = new Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始读取称量数据");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());

                        isWeighingRead = false;

                        // Started before AsyncRead, so a read that never reports back still
                        // reaches the timeout handler.
                        DountdownWeighing.Start();

                        OpcuaGroupDataUpload.AsyncRead(OpcuaGroupDataUpload.Items.ToArray(), 0);

                        arrLog = new ArrayList();
                        arrLog.Add("读取称量数据结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                    }
                });

                Taskw.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Handles the read result. Success needs a non-null array with no ResultID false. Anything
        /// else is logged and calls GetWeighing again, which passes its guard because the flag was
        /// already re-opened above.
        /// </summary>
        private void OpcuaGroupDataUpload_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                isWeighingRead = true;

                // Stopping the countdown here keeps the timeout handler from starting a second
                // read for a request that has already answered.
                DountdownWeighing.Stop();

                //检查读取返回状态
                if (ItemValues != null && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量成功");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());

                    Dictionary<int, double> dicItemValues = new Dictionary<int, double>();
                    // Only items named Weight pass the filter, and each is stored under its
                    // ClientHandle. A duplicate ClientHandle makes Dictionary.Add throw
                    // ArgumentException, which the catch below logs.
                    foreach (Item itemValue in ItemValues.Where(t => t.Name == "Weight"))
                    {
                        switch (itemValue.Name)
                        {
                            case "WO":
                                dicItemValues.Add(itemValue.ClientHandle, (int)(itemValue.Value));
                                break;
                            case "Batch":
                                dicItemValues.Add(itemValue.ClientHandle, (int)(itemValue.Value));
                                break;
                            case "Step":
                                dicItemValues.Add(itemValue.ClientHandle, (int)(itemValue.Value));
                                break;
                            case "Weight":
                                // Value is unboxed as int and divided by 10^DecimalDigit: raw
                                // 12345 with DecimalDigit 2 gives 123.45. A Value boxed as any
                                // type other than int throws InvalidCastException. The ToString
                                // and Double.Parse round trip uses the current culture in both
                                // directions.
                                dicItemValues.Add(itemValue.ClientHandle, Double.Parse(((int)itemValue.Value / (double)Math.Pow(10, ScaleProperty.DecimalDigit)).ToString()));
                                break;
                            default:
                                dicItemValues.Add(itemValue.ClientHandle, (int)((short)itemValue.Value / (double)Math.Pow(10, itemValue.DecimalDigit)));
                                break;
                        }
                    }

                }
                else
                {
                    //重写读取称量纪录
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量失败，重新获取");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                    // The retry reads the whole group again at once, with no pause before it.
                    GetWeighing();
                }


            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Timeout path for weighing: re-opens the flag so the GetWeighing call below passes its
        /// guard, then reads again. Being virtual, a derived scale can replace this retry.
        /// </summary>
        protected virtual void DountdownWeighing_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                isWeighingRead = true;
                //重写读取称量纪录
                arrLog = new ArrayList();
                arrLog.Add("PC 读取称量纪录失败,重写读取称量纪录,读取超时");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.BUSINESS, ScaleProperty.ScaleType.ToString());
                GetWeighing();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        #endregion

        /// <summary>
        /// Re-opens both busy flags before the base reset. A write or read still pending at reset
        /// then no longer blocks the next FormulaWrite or GetWeighing.
        /// </summary>
        protected override void ResetDispose()
        {
            try
            {
                isFormulaWrite = true;
                isWeighingRead = true;
                base.ResetDispose();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

    }
}

using ControllerLib.Business.Enum;
using System;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 段配方
    /// </summary>
    public class SectionFormulaModel : IDisposable
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string WorkOrderNo { get; set; }
        /// <summary>
        /// 配方号
        /// </summary>
        public string FormulaNo { get; set; }
        /// <summary>
        /// 配方名称
        /// </summary>
        public string FormulaName { get; set; }
        /// <summary>
        /// 批次
        /// </summary>
        public int Batch { get; set; }
        /// <summary>
        /// 当前批次
        /// </summary>
        public int CurrentBatch { get; set; }
        /// <summary>
        /// 段
        /// </summary>
        public int Section { get; set; }
        /// <summary>
        /// 间隔时间
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 当前段生产计量状态
        /// </summary>
        public SectionProductionEnum SectionProductionEnum { get; set; }
        /// <summary>
        /// 段详细配方
        /// </summary>
        public List<FormulaDetailModel> FormulaDetailModels { get; set; }

        /// <summary>
        /// The detail list is replaced with a new empty list and not cleared, so a caller that
        /// still holds the old list keeps its contents.
        /// </summary>
        public void Dispose()
        {
            WorkOrderNo = "";
            FormulaNo = "";
            FormulaName = "";
            Batch = 0;
            CurrentBatch = 0;
            Section = 0;
            Interval = 0;
            SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
            FormulaDetailModels = new List<FormulaDetailModel>();
        }
    }
}

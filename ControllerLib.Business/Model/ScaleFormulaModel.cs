using ControllerLib.Business.Enum;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 秤配方
    /// </summary>
    public class ScaleFormulaModel
    {
        /// <summary>
        /// 批次
        /// </summary>
        public int Batch { get; set; }
        /// <summary>
        /// 目标批次
        /// </summary>
        public int TargetBatch { get; set; }
        /// <summary>
        /// 当前批次
        /// </summary>
        public int CurrentBatch { get; set; }
        /// <summary>
        /// Tells which scale this recipe belongs to. Together with MeteringEnd it gives the
        /// per-scale metering state of a work order.
        /// </summary>
        public ScaleTypeEnum ScaleType { get; set; }
        public bool MeteringEnd { get; set; }
        /// <summary>
        /// 段详细配方
        /// </summary>
        public List<SectionFormulaModel> SectionFormulaModels { get; set; }
    }
}

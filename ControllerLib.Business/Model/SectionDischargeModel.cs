using ControllerLib.Business.Enum;
using System;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 段出料配方
    /// </summary>
    public class SectionDischargeModel:IDisposable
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
        /// 进入状态
        /// </summary>
        public bool RemoteCall { get; set; }
        /// <summary>
        /// 当前段出料状态
        /// </summary>
        public SectionDischargeEnum SectionDischargeStatus { get; set; }
        /// <summary>
        /// 出料秤
        /// </summary>
        public List<ScaleDischargeModel> ScaleDischarges { get; set; }

        /// <summary>
        /// Only the remote-call flag is reset. The order, batch and discharge state are kept, so
        /// the discharge record can still be read after the reset.
        /// </summary>
        public void Dispose()
        {
            RemoteCall = false;
        }
    }
}

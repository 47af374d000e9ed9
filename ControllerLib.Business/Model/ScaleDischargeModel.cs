using ControllerLib.Business.Enum;
using System;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 秤料配方
    /// </summary>
    public class ScaleDischargeModel:IDisposable
    {
        /// <summary>
        /// 秤类型
        /// </summary>
        public ScaleTypeEnum ScaleType { get; set; }
        /// <summary>
        /// 间隔时间
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 期望放料位置
        /// </summary>
        public bool KeepReady { get; set; }
        /// <summary>
        /// 出料完成
        /// </summary>
        public bool DischargeComplete { get; set; }

        /// <summary>
        /// Clears only the run-time flags. ScaleType and Interval are configuration and survive a
        /// reset.
        /// </summary>
        public void Dispose()
        {
            KeepReady = false;
            DischargeComplete = false;
        }
    }
}

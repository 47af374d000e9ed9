namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 称量状态：0 待称量 1：正在称量 2：称量完成. Every state up to Metering counts as pending.
    /// </summary>
    public enum MeteringEnum
    {
        WaitMetering,
        Metering,
        MeteringComplete
    }

    public enum RubberBarcodeScanEnum
    {
        NotScanning
    }

    public enum SectionProductionEnum
    {
        WaitingMeasuring
    }

    public enum ScaleTypeEnum
    {
    }

    public enum SectionDischargeEnum
    {
    }

    public enum WorkOrderProductionEnum
    {
        Default
    }
}

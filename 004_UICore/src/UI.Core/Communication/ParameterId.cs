namespace UI.Core.Communication
{
    /// <summary>
    /// The ids of the device information items (cfg_info:&lt;id&gt;:&lt;value&gt; rows, read by DeviceInfo).
    /// </summary>
    public enum ParameterId
    {
        FirmwareVersion = 1,
        ConfigurationInfo = 2,
        HwVersion = 3,
        DeviceImei = 4,
        ActiveSim = 5,
        Sim1State = 6,
        Sim2State = 7,
        SimPinRetryCount = 8,
        SimPinState = 9,
        SimPinEnabled = 10,
        IoRecordsEnabled = 11,
        SpecificationId = 12,
        Features = 13,
        FirmwareRevision = 14
    }
}

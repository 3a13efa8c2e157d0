/*
 * Names thirteen categories of internal device status, from device info and GNSS through records,
 * sockets and maintenance.
 */
namespace FMB.Configurator.DeviceInternalStatuses
{
    public enum InternalStatusGroup
    {
        Internal,
        DeviceInfo,
        GnssStatus,
        Satellites,
        Location,
        GsmStatus,
        GprsTraffic,
        Records,
        SmsCount,
        Sockets,
        IoInfo,
        ObdLvcanInfo,
        Maintanence
    }
}

/*
 * Enumerations used to describe a socket: its network type, its number, what sockets 0 and 1 are
 * used for, and whether it is open or closed. Each value carries a Description attribute that
 * holds a key string, not display text. NetworkType starts at -1 for a socket that is not open, so
 * Tcp is 0 and Udp is 1.
 */
using System.ComponentModel;

namespace FMB.Configurator.DeviceInternalStatuses.Sockets.Model
{
    public enum NetworkType
    {
        [Description("status.not_open")]
        NotOpen = -1,
        [Description("status.tcp")]
        Tcp,
        [Description("status.udp")]
        Udp
    }

    public enum SocketNumber
    {
        [Description("status.socket_0")]
        Zero,
        [Description("status.socket 1")]
        One,
        [Description("status.socket 2")]
        Two,
        [Description("status.socket 3")]
        Three,
        [Description("status.socket 4")]
        Four,
        [Description("status.socket 5")]
        Five
    }

    public enum Sock0Usage
    {
        [Description("status.avl_data_sending")]
        AvlDataSending
    }

    public enum Sock1Usage
    {
        [Description("status.none")]
        None,
        [Description("status.firmware_download_old")]
        FirmwareDownloadOld,
        [Description("status.firmware_download_new")]
        FirmwareDownloadNew,
        [Description("status.device_configuration")]
        DeviceConfiguration
    }

    public enum Status
    {
        [Description("status.closed")]
        Closed,
        [Description("status.open")]
        Open
    }
}

namespace UI.Core.Helpers.Enums
{
    /// <summary>
    /// First byte of a file data ACK/NACK (FileDataAckNack from the device, FileFolderDataAckNack from the host)
    /// </summary>
    public enum FileDataAckNackReturnCode : byte
    {
        DataOk = 0x00,

        FinishDataOk = 0x01,

        /// <summary>
        /// The packet whose number follows (i32) has to be sent again
        /// </summary>
        DataPacketToResend = 0x02,

        DataError = 0x03
    }

    /// <summary>
    /// Whether the device acknowledged an uploaded file packet
    /// </summary>
    public enum FileAckEnum
    {
        /// <summary>
        /// Zero, so a default value means not received.
        /// </summary>
        NotReceived = 0,

        Received = 1
    }

    /// <summary>
    /// Why the device did not acknowledge an uploaded file packet
    /// </summary>
    public enum FileNackEnum
    {
        /// <summary>
        /// Zero, the default, meaning no NACK reason.
        /// </summary>
        None = 0,

        CrcError = 1,

        MissingPackage = 2
    }
}

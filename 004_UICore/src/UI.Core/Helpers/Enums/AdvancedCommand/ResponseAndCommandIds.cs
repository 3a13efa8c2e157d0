namespace UI.Core.Helpers.Enums.AdvancedCommand
{
    /// <summary>
    /// Identifies the frame format. Unknown is 0, so an unset ProtocolId field reads as Unknown.
    /// </summary>
    public enum ProtocolId : uint
    {
        Unknown = 0,

        FMBX = 0x46_4D_42_58
    }

    /// <summary>
    /// Values are wire ids, so keep them unique and never renumber them. Source order is not value
    /// order: ToggleDout 46 comes after GetAccResult 52. Most commands are even and are answered by
    /// the next odd ResponseId (GetStatusData 2 → StatusData 3). RemoveReadRecords 21 is odd.
    /// </summary>
    public enum CommandId : ushort
    {
        /// <summary>
        /// Unknown command
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Get device status (with type included)
        /// </summary>
        GetStatusData = 2,

        /// <summary>
        /// Megre but do not send yet data
        /// </summary>
        ResetSentData = 4,

        /// <summary>
        /// Remove all received data
        /// </summary>
        ResetReceivedData = 6,

        /// <summary>
        /// Discard queued SMS messages
        /// </summary>
        ResetSentSms = 8,

        /// <summary>
        /// Reset received SMS
        /// </summary>
        ResetReceivedSms = 10,

        /// <summary>
        /// Formats FAT32 file system of micro sd
        /// </summary>
        FormatSdCard = 12,

        /// <summary>
        /// Request count of total records
        /// </summary>
        GetTotalRecordsCount = 16,

        /// <summary>
        /// Request recorded data
        /// </summary>
        GetRecords = 18,

        /// <summary>
        /// Remove read records from an SD card
        /// </summary>
        RemoveReadRecords = 21,

        /// <summary>
        /// Request Bluetooth LLS devices Id's
        /// </summary>
        RequestLlsFuelIds = 22,

        /// <summary>
        /// Scan Bluetooth BLE devices command message id
        /// </summary>
        ScanBtBleDevices = 24,

        /// <summary>
        /// Connect Bluetooth BLE devices command message id
        /// </summary>
        ConnectToBtBleDevice = 26,

        /// <summary>
        /// Answered by DeviceInfoResponse 29. Each Request*Info id up to RequestLvcanInfo 38 is
        /// answered by the next odd id.
        /// </summary>
        RequestDeviceInfo = 28,

        RequestGnssInfo = 30,

        RequestGsmInfo = 32,

        RequestIoInfo = 34,

        RequestObdInfo = 36,

        RequestLvcanInfo = 38,

        /// <summary>
        /// Command id to start ACC data reading
        /// </summary>
        StartReadAcc = 48,

        /// <summary>
        /// Command id to stop ACC data reading
        /// </summary>
        StopReadAcc = 50,

        /// <summary>
        /// Command id to get ACC reading result
        /// </summary>
        GetAccResult = 52,

        /// <summary>
        /// Answered by ResponseId.ToggleDout 47.
        /// </summary>
        ToggleDout = 46,

        /// <summary>
        /// Answered by FileManagementRequestResponse 41.
        /// </summary>
        FileManagementRequest = 40,

        FileDataPacket = 42,

        /// <summary>
        /// Sent by the host about file data it receives. Its first byte is a
        /// FileDataAckNackReturnCode. AdvancedTypes.ReadGet.OpenFile shares the value 0x02 with
        /// DataPacketToResend.
        /// </summary>
        FileFolderDataAckNack = 44,

        /// <summary>
        /// Answered by DallasTemperatureIds 55.
        /// </summary>
        RequestDallasTemperatureIds = 54,

        // The ids below are not in the device documentation; they are chosen once here
        // (wire formats: Communication/Commands/AdvancedCommands/AdvancedCommand.cs).

        /// <summary>
        /// Bluetooth control: the payload is a sub-command (one of the BT* ids below, ScanBtBleDevices or GetBleService) as RequestAdvancedCommand.GetPayload gives it
        /// </summary>
        BTControl = 60,

        /// <summary>
        /// This id and the other BT* ids down to BTPairClear travel only inside a BTControl
        /// payload. The reply comes as BTControlResponse 61.
        /// </summary>
        BTControlDiscoverable = 62,

        BTScanStart = 64,

        BTScanStop = 66,

        BTScanState = 68,

        BTScanList = 70,

        BTPairList = 72,

        BTPairStart = 74,

        BTPairStatus = 76,

        BTEnterPin = 78,

        BTPairClearAll = 80,

        BTPairClear = 82,

        /// <summary>
        /// Request the services of a BLE device (payload: its address)
        /// </summary>
        GetBleService = 84,

        /// <summary>
        /// Answered by LogCaptureStarted 87. StopLogCapture 88 is answered by LogCaptureStopped 89.
        /// </summary>
        StartLogCapture = 86,

        StopLogCapture = 88,

        /// <summary>
        /// Request the log captured between StartLogCapture and StopLogCapture
        /// </summary>
        RequestLogs = 90,

        /// <summary>
        /// Request the list of dump files
        /// </summary>
        GetDumpFileStructure = 92,

        /// <summary>
        /// Request the list of certificate and key files on the device
        /// </summary>
        ListOfAllCertificateOrKeyFiles = 94,

        /// <summary>
        /// Answered by Cn0Response 97.
        /// </summary>
        Cn0Request = 96,

        /// <summary>
        /// A text ("cfg") command carried in an advanced frame: the payload is the command text, the reply payload the reply text
        /// </summary>
        TextCommand = 98,
    }

    /// <summary>
    /// Unknown is 0xFFFF, not 0, so a zero-initialized ResponseId matches no member. Test for
    /// Unknown explicitly.
    /// </summary>
    public enum ResponseId : ushort
    {
        /// <summary>
        /// Unknown response
        /// </summary>
        Unknown = 0xFFFF,

        /// <summary>
        /// Generic positive ack response
        /// </summary>
        Ack = 1, // 0x0001

        /// <summary>
        /// Response for status
        /// </summary>
        StatusData = 3,

        /// <summary>
        /// Ack response for command to merge all data
        /// </summary>
        ResetSentDataAck = 5,

        /// <summary>
        /// Ack response for Reset received data
        /// </summary>
        ResetReceivedDataAck = 7,

        /// <summary>
        /// Ack response for Reset sent SMS
        /// </summary>
        ResetSentSmsAck = 9,

        /// <summary>
        /// Ack response for reset received SMS
        /// </summary>
        ResetReceivedSmsAck = 11,

        /// <summary>
        /// Ack response for formatting FAT32 sd card
        /// </summary>
        FormatSdAck = 13,

        /// <summary>
        /// Nack response for formatting FAT32 sd card
        /// </summary>
        FormatSdNack = 15,

        /// <summary>
        /// Response for get total record count
        /// </summary>
        TotalRecordsCountResponse = 17,

        /// <summary>
        /// Response for get records
        /// </summary>
        RecordsData = 19,

        /// <summary>
        /// Response for generic device error
        /// </summary>
        ErrorResponse = 20,

        /// <summary>
        /// Response for Bluetooth LLS Ids list
        /// </summary>
        LlsFuelIds = 23,

        /// <summary>
        /// Response for scan Bluetooth BLE command
        /// </summary>
        ScanBtBleDevicesResponse = 25,

        /// <summary>
        /// Response for connect device command
        /// </summary>
        ConnectToBtBleDevice = 27,

        DeviceInfoResponse = 29,

        GnssInfoResponse = 31,

        GsmInfoResponse = 33,

        IoInfoResponse = 35,

        ObdInfo = 37,

        LvcanInfo = 39,

        /// <summary>
        /// Response ID of start read ACC command
        /// </summary>
        StartReadAcc = 49,

        /// <summary>
        /// Response ID of stop read ACC command
        /// </summary>
        StopReadAcc = 51,

        /// <summary>
        /// Response ID of ACC reading result command
        /// </summary>
        GetAccResult = 53,

        /// <summary>
        /// No CommandId 56 exists, so this response has no request of its own.
        /// </summary>
        RecordsCount = 57,

        ToggleDout = 47,

        FileManagementRequestResponse = 41,

        FileFolderDataResponse = 43,

        /// <summary>
        /// Sent by the device about packets the host uploads. Its first byte is a
        /// FileDataAckNackReturnCode.
        /// </summary>
        FileDataAckNack = 45,

        DallasTemperatureIds = 55,

        // Chosen once here, like the command ids above.

        /// <summary>
        /// Response to a Bluetooth control command
        /// </summary>
        BTControlResponse = 61,

        /// <summary>
        /// Answers GetBleService 84.
        /// </summary>
        BleServices = 85,

        LogCaptureStarted = 87,

        LogCaptureStopped = 89,

        /// <summary>
        /// Response with the captured log
        /// </summary>
        Logs = 91,

        /// <summary>
        /// Answers GetDumpFileStructure 92. CertificateOrKeyFiles 95 answers
        /// ListOfAllCertificateOrKeyFiles 94.
        /// </summary>
        DumpFileStructure = 93,

        CertificateOrKeyFiles = 95,

        Cn0Response = 97,

        /// <summary>
        /// Carries the reply text of TextCommand 98.
        /// </summary>
        TextCommandResponse = 99,
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Conventions;
using UI.Core.Helpers.Enums.FileManagement;
using AdvancedTypes = UI.Core.Helpers.Enums.AdvancedCommand.AdvancedTypes;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// Creates the advanced requests (frame format in AdvancedCommand). Payloads of the ready-made requests:
    ///   file data            FileDataPacket        u32 packet number | data
    ///   file download        FileManagementRequest FileManagement(DownloadFile, RequestingPath)
    ///   file delete          FileManagementRequest FileManagement(RemoveFile, RequestingPath)
    ///   read failsafe mode   FileManagementRequest FileManagement(DownloadFile, Download = All)
    ///   download status/get  FileFolderDataAckNack u8 status (0 ok, 3 error/reset) | [i32 chunk number when 2 = send chunk again]
    ///   text requests        TextCommand           the text of the "cfg" command (TextCommand.cs), e.g. cfg_info, cfg_reboot
    /// </summary>
    public sealed class CommandFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const byte DownloadStatusOk = 0x00;
        private const byte DownloadStatusError = 0x03;

        /// <summary>
        /// Stays 1.0 until UpdateProtocolVersion is called.
        /// </summary>
        private Version _protocolVersion = new Version(1, 0);
        private StatusProtocolFeatures _statusProtocolFeatures = StatusProtocolFeatures.None;

        public Version ProtocolVersion
        {
            get { return _protocolVersion; }
        }

        public StatusProtocolFeatures StatusProtocolFeatures
        {
            get { return _statusProtocolFeatures; }
        }

        public void UpdateProtocolVersion(Version protocolVersion)
        {
            Log.DebugFormat("Advanced protocol version: {0}", protocolVersion);
            // A null version falls back to 1.0, so ProtocolVersion is never null.
            _protocolVersion = protocolVersion ?? new Version(1, 0);
        }

        public void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures)
        {
            Log.DebugFormat("Status protocol features: {0}", statusProtocolFeatures);
            _statusProtocolFeatures = statusProtocolFeatures;
        }

        /// <summary>
        /// Unknown yields no command. A timeout of 0 keeps the connection manager's timeout.
        /// </summary>
        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, byte[] payload = null, int timeout = 0)
        {
            if (commandId == CommandId.Unknown)
            {
                return null;
            }

            return new RequestAdvancedCommand(commandId, payload) { TimeoutOverride = timeout };
        }

        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, int timeout)
        {
            return CreateCommand(commandId, null, timeout);
        }

        #region Files

        /// <summary>
        /// Packet 7 with 100 data bytes gives a 104-byte payload whose first 4 bytes hold 7. A null
        /// data array throws before any command is built.
        /// </summary>
        public AdvancedCommand CreateFileData(int packetNumber, byte[] data)
        {
            var payload = new byte[4 + data.Length];
            Buffer.BlockCopy(EndianBitConverter.GetBytes(packetNumber), 0, payload, 0, 4);
            Buffer.BlockCopy(data, 0, payload, 4, data.Length);
            return new RequestAdvancedCommand(CommandId.FileDataPacket, payload);
        }

        /// <summary>
        /// Builds the same FileDataPacket frame as CreateFileData; acknowledged packets differ only
        /// in where the sender expects an answer.
        /// </summary>
        public AdvancedCommand CreateFileDataAck(int packetNumber, byte[] data)
        {
            return CreateFileData(packetNumber, data);
        }

        public AdvancedCommand CreateFileDownload(string filePath)
        {
            return CreateFileManagement(FileManagementCommand.DownloadFile,
                new FileManagementParameter(FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(filePath)));
        }

        public AdvancedCommand CreateReadFailsafeMode()
        {
            return CreateFileManagement(FileManagementCommand.DownloadFile,
                new FileManagementParameter(FileManagementRequestParameter.Download, FileManagementParameterValue<byte>.Create((byte)FileManagementRequestParameterDownloadValue.All)));
        }

        public AdvancedCommand CreateAdvancedDeleteFile(string filePath)
        {
            return CreateFileManagement(FileManagementCommand.RemoveFile,
                new FileManagementParameter(FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(filePath)));
        }

        /// <summary>
        /// true sends status 0, false sends 3; the device answers either with an Ack (u8 0).
        /// </summary>
        public AdvancedCommand CreateFileDownloadCompletedAck(bool isSuccess)
        {
            return new RequestAdvancedCommand(CommandId.FileFolderDataAckNack, new[] { isSuccess ? DownloadStatusOk : DownloadStatusError });
        }

        public AdvancedCommand CreateFileReadReset()
        {
            // A reset sends the same status byte as a failed download.
            return new RequestAdvancedCommand(CommandId.FileFolderDataAckNack, new[] { DownloadStatusError });
        }

        /// <summary>
        /// 5 bytes: the ReadGet byte, then the chunk as i32. Waits up to 30 s because the reply can
        /// carry a whole chunk.
        /// </summary>
        public AdvancedCommand CreateFileReadGet(AdvancedTypes.ReadGet readGet, int chunk)
        {
            var payload = new byte[5];
            payload[0] = (byte)readGet;
            Buffer.BlockCopy(EndianBitConverter.GetBytes(chunk), 0, payload, 1, 4);
            return new RequestAdvancedCommand(CommandId.FileFolderDataAckNack, payload) { TimeoutOverride = 30000 };
        }

        private static AdvancedCommand CreateFileManagement(FileManagementCommand command, params FileManagementParameter[] parameters)
        {
            return new RequestAdvancedCommand(CommandId.FileManagementRequest, new FileManagement(command, parameters).ToBytes());
        }

        #endregion

        #region Text requests

        public AdvancedCommand CreateInfo()
        {
            return CreateText("cfg_info");
        }

        public AdvancedCommand CreateReboot()
        {
            return CreateText("cfg_reboot");
        }

        public AdvancedCommand CreateBtControlGet()
        {
            return CreateText("cfg_bt:0:2");
        }

        public AdvancedCommand CreateBtControlGetStat()
        {
            return CreateText("cfg_bt:1:0");
        }

        /// <summary>
        /// [101, 102] gives "cfg_getparam:101;102". An empty list leaves nothing after the colon.
        /// </summary>
        public AdvancedCommand CreateAdvancedGetCommand(List<int> parameterIds)
        {
            return CreateText("cfg_getparam:" + string.Join(";", parameterIds));
        }

        public AdvancedCommand CreateAdvancedSetCommand(List<SetParameter> parameters)
        {
            // Invariant culture keeps '.' as the decimal separator on any locale: Id 5 with Value
            // 1.5 gives "5:1.5".
            return CreateText("cfg_setparam:" + string.Join(";", parameters.Select(p => p.Id + ":" + Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }

        public AdvancedCommand CreateAdvancedStoreConfigurationCommand()
        {
            return CreateText("cfg_store");
        }

        public static AdvancedCommand CreateSimSelect(byte simSlot)
        {
            // The slot is written as a decimal number.
            return CreateText($"cfg_simpin_select:{simSlot}");
        }

        public AdvancedCommand CreateSimPinSet(byte simSlot, string pin)
        {
            // The pin is inserted unchanged, and ':' separates the fields.
            return CreateText($"cfg_simpin_set:{simSlot}:{pin}");
        }

        public AdvancedCommand CreateSimPinDisable(byte simSlot, string pin)
        {
            return CreateText($"cfg_simpin_disable:{simSlot}:{pin}");
        }

        public AdvancedCommand CreateSimPinEnable(byte simSlot, string pin)
        {
            return CreateText($"cfg_simpin_enable:{simSlot}:{pin}");
        }

        public AdvancedCommand CreateSimPinClear(byte simSlot)
        {
            return CreateText($"cfg_simpin_clear:{simSlot}");
        }

        public AdvancedCommand CreateSimPin(byte simSlot, string pin)
        {
            return CreateText($"cfg_simpin_pin:{simSlot}:{pin}");
        }

        public AdvancedCommand CreateSimPinPuk(byte simSlot, string pin, string puk)
        {
            return CreateText($"cfg_simpin_puk:{simSlot}:{pin}:{puk}");
        }

        public static AdvancedCommand CreateSimPinPlmn(byte simSlot, string pin, string plmn)
        {
            return CreateText($"cfg_simpin_plmn:{simSlot}:{pin}:{plmn}");
        }

        /// <summary>
        /// All text requests share CommandId.TextCommand, so each expects the response one above
        /// TextCommand.
        /// </summary>
        private static AdvancedCommand CreateText(string text)
        {
            return new RequestAdvancedCommand(CommandId.TextCommand, text);
        }

        #endregion
    }

    /// <summary>
    /// GetBleService: payload = the BLE device address; answered like BleServicesParser reads
    /// </summary>
    public static class BleServicesCommandFactory
    {
        /// <summary>
        /// A null or empty address yields no command instead of an empty payload. The 30 s timeout
        /// allows for the device's service lookup.
        /// </summary>
        public static Maybe<AdvancedCommand> Create(byte[] address)
        {
            if (address == null || address.Length == 0)
            {
                return null;
            }

            return new RequestAdvancedCommand(CommandId.GetBleService, address) { TimeoutOverride = 30000 };
        }
    }
}

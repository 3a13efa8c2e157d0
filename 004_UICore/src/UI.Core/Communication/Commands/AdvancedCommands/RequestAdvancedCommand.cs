using System;
using SerialPortWrapper;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// An advanced request with a payload of bytes or of ASCII text. GetPayload gives it as the payload of another command
    /// (BTControl carries its sub-command so): CommandId u16 | Payload.
    /// </summary>
    public class RequestAdvancedCommand : AdvancedCommand
    {
        public RequestAdvancedCommand(CommandId commandId, byte[] payload = null)
            : base(commandId, payload)
        {
        }

        public RequestAdvancedCommand(CommandId commandId, string payload)
            : base(commandId, EndianBitConverter.GetBytes(payload))
        {
        }

        public byte[] GetPayload()
        {
            // Two bytes for the CommandId, then the payload. For example, a 3-byte payload gives a
            // 5-byte array.
            var bytes = new byte[2 + Payload.Length];
            // The id is cast to ushort, so only its low 16 bits are written.
            Buffer.BlockCopy(EndianBitConverter.GetBytes((ushort)CommandId), 0, bytes, 0, 2);
            Buffer.BlockCopy(Payload, 0, bytes, 2, Payload.Length);
            return bytes;
        }
    }

    /// <summary>
    /// Starts a BLE scan (no payload)
    /// </summary>
    public sealed class BleDiscoverCommand : RequestAdvancedCommand
    {
        /// <summary>
        /// How long the device scans, in ms
        /// </summary>
        public const int DiscoveryDuration = 30000;

        public BleDiscoverCommand()
            : base(CommandId.ScanBtBleDevices)
        {
            // AdvancedReadInternal uses a TimeoutOverride above 0 instead of the default Timeout,
            // so the reply is awaited for the whole 30000 ms scan.
            TimeoutOverride = DiscoveryDuration;
        }
    }
}

// The tracker's firmware update, as Jalterex.Firmware runs it (its requests end with LF, the replies with CR):
//   host ":cfg_updquery:<device id>,<MM.mm.bb>[,<spec id>]"  device "<UPDQUERY>:<code>\r": 0 accepted, 1 another device,
//                                                            3 another specification, 4 an unreadable query (Transmission)
//   host ".run_uart_boot_mode?"                              device "<UPDATEFWST>:<code>\r": 0 when an accepted update waits
//   host ".run_uart_boot_mode"                               device "CCCC" (a YModem-CRC receiver's call); from here on the
//                                                            link carries YModem-1K blocks, not text lines:
//   host block 0 (file name NUL size NUL)                    device ACK 'C'
//   host blocks 1, 2, … (SOH 128 / STX 1024 bytes)           device ACK, or NAK when the block's CRC or number is wrong
//   host EOT                                                 device ACK 'C'
//   host an empty block 0                                    device ACK, then "reboots" into the accepted version and
//                                                            reads text again.
// Block: SOH|STX, number, 255 - number, data, CRC-16/XMODEM of the data (high byte first).
// A received block is logged in ReceivedCommands as "YMODEM:<number>:ACK|NAK"; EOT as "YMODEM:EOT".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DeviceStandIn
{
    public sealed partial class FmbDevice
    {
        private const byte Soh = 0x01;
        private const byte Stx = 0x02;
        private const byte Eot = 0x04;
        private const byte Ack = 0x06;
        private const byte Nak = 0x15;
        private static readonly Regex UpdateQuery = new Regex(@"^cfg_updquery:(?<Device>\d+),(?<Version>\d{2}\.\d{2}\.\d{2})(,(?<Spec>\d+))?$");

        private string _acceptedVersion;
        private YModemReceiver _receiver;

        /// <summary>The device model firmware containers name (the container's device id).</summary>
        public int DeviceId { get; } = 920;

        /// <summary>The image the bootloader received last.</summary>
        public byte[] FirmwareImage { get; private set; }

        /// <summary>When set, the block with this number (0: the one naming the file) is taken once as if a byte of it had changed on the way.</summary>
        public int? CorruptBlockOnce { get; set; }

        /// <summary>When set, the block with this number goes unanswered once, as if it had been lost on the way.</summary>
        public int? LoseBlockOnce { get; set; }

        /// <summary>True while the bootloader takes YModem blocks instead of text lines.</summary>
        public bool InBootloader => _receiver != null;

        partial void AddBootloaderHandlers()
        {
            // The query starts with ':', so its name is the empty text before the first ':'.
            _textHandlers[string.Empty] = QueryUpdate;
            _textHandlers[".run_uart_boot_mode?"] = args => string.Format("<UPDATEFWST>:{0}\r", _acceptedVersion == null ? 1 : 0);
            _textHandlers[".run_uart_boot_mode"] = args =>
            {
                if (_acceptedVersion == null)
                {
                    return "<UPDATEFWST>:1\r";
                }
                _receiver = new YModemReceiver();
                return "CCCC";
            };
        }

        private string QueryUpdate(string args)
        {
            var match = UpdateQuery.Match(args);
            int code;
            if (!match.Success)
            {
                code = 4;
            }
            else if (int.Parse(match.Groups["Device"].Value, CultureInfo.InvariantCulture) != DeviceId)
            {
                code = 1;
            }
            else if (match.Groups["Spec"].Success && int.Parse(match.Groups["Spec"].Value, CultureInfo.InvariantCulture) != SpecId)
            {
                code = 3;
            }
            else
            {
                code = 0;
            }
            _acceptedVersion = code == 0 ? match.Groups["Version"].Value : null;
            return string.Format("<UPDQUERY>:{0}\r", code);
        }

        // In UART boot mode: reads the block that starts with head (or EOT) and answers it. A byte that starts no block
        // ends the boot mode (as the bootloader's own timeout would) and is read as the start of a text line.
        private byte[] ReceiveBlock(Stream stream, List<byte> head)
        {
            byte first = head[0];
            if (head.Count > 1 || (first != Soh && first != Stx && first != Eot))
            {
                _receiver = null;
                return HandleText(stream, head);
            }
            if (first == Eot)
            {
                Log("YMODEM:EOT");
                _receiver.EndOfTransmission = true;
                return new[] { Ack, (byte)'C' };
            }

            byte[] block = ReadExactly(stream, 2 + (first == Stx ? 1024 : 128) + 2);
            int number = block[0];
            var data = CopyRange(block, 2, block.Length - 4);
            if (LoseBlockOnce == number && !_receiver.EndOfTransmission)
            {
                LoseBlockOnce = null;
                return null;
            }
            if (CorruptBlockOnce == number && !_receiver.EndOfTransmission)
            {
                CorruptBlockOnce = null;
                data[0] ^= 0xFF;
            }
            bool valid = block[1] == (byte)(0xFF - number)
                && Crc16Xmodem(data) == ((block[block.Length - 2] << 8) | block[block.Length - 1]);
            byte[] reply = valid ? _receiver.Take(number, data) : null;
            Log(string.Format(CultureInfo.InvariantCulture, "YMODEM:{0:D2}:{1}", number, reply == null ? "NAK" : "ACK"));
            if (reply != null && _receiver.Finished)
            {
                Reboot(_receiver.Image);
            }
            return reply ?? new[] { Nak };
        }

        private void Reboot(byte[] image)
        {
            _receiver = null;
            if (image != null)
            {
                FirmwareImage = image;
                FirmwareVersion = _acceptedVersion;
            }
            _acceptedVersion = null;
            Connected = false;
        }

        private static int Crc16Xmodem(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }
            return crc;
        }

        /// <summary>One YModem batch of one file: block 0 names it, the numbered blocks carry it, EOT and an empty block 0 end it.</summary>
        private sealed class YModemReceiver
        {
            private readonly MemoryStream _data = new MemoryStream();
            private int _size = -1;
            private int _next;

            public bool EndOfTransmission { get; set; }

            public bool Finished { get; private set; }

            /// <summary>The file as its block 0 announced it; null when fewer bytes came.</summary>
            public byte[] Image => _data.Length >= _size ? CopyRange(_data.ToArray(), 0, _size) : null;

            // The reply to a block whose CRC is right, or null (NAK) when its number is not the one expected.
            public byte[] Take(int number, byte[] data)
            {
                if (EndOfTransmission)
                {
                    Finished = number == 0;
                    return Finished ? new[] { Ack } : null;
                }
                if (_size < 0)
                {
                    if (number != 0)
                    {
                        return null;
                    }
                    string[] header = Encoding.ASCII.GetString(data).Split('\0');
                    // YModem lets a space and further fields follow the size. This stub reads only
                    // a bare number, so a size followed by more fields fails to parse and counts
                    // as size 0.
                    _size = header.Length > 1 && int.TryParse(header[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int size) ? size : 0;
                    _next = 1;
                    return new[] { Ack, (byte)'C' };
                }
                if (number == (byte)(_next - 1))
                {
                    return new[] { Ack }; // the block again: its ACK was lost
                }
                if (number != (byte)_next)
                {
                    return null;
                }
                _data.Write(data, 0, data.Length);
                _next++;
                return new[] { Ack };
            }
        }
    }
}

// The status area of the device stand-in: statuses, counters, SD card, digital outputs, sensor ids, the tracker's own
// Bluetooth radio, BLE devices, log and accelerometer capture. Advanced frames as in FmbDevice.cs; every reply echoes
// the request's RequestId. Request (CommandId: payload) -> reply (ResponseId: payload):
//   GetStatusData 2, RequestIoInfo 34, RequestObdInfo 36, RequestLvcanInfo 38: none
//       -> StatusData 3, IoInfoResponse 35, ObdInfo 37, LvcanInfo 39: u8 status type (the request's CommandId), then per value
//          [u16 id][u8 type][u8 length, strings and byte arrays only][value], type bytes as ParameterTypeMap (StatusDataResponse);
//          status 0x30F (digital outputs) is a string, one character per output in output order: '1' on, '0' off
//   ResetSentData 4, ResetReceivedData 6, ResetSentSms 8, ResetReceivedSms 10: none -> CommandId + 1, empty; the counter is zeroed
//   FormatSdCard 12: none -> FormatSdAck 13 (the card's files are gone), or FormatSdNack 15 when no card is inserted
//   RequestLlsFuelIds 22, RequestDallasTemperatureIds 54: u8 SensorType -> LlsFuelIds 23, DallasTemperatureIds 55: one byte per sensor, then 0xFF
//   ToggleDout 46: u8 output, u8 1 on / 0 off -> ToggleDout 47: u8 output, u8 state
//   BTControl 60: u16 sub-command | argument (ASCII address or PIN; GetBleService: the raw BLE address) -> BTControlResponse 61: u16 sub-command |
//          BTScanState: u8 1 scanning / 0 not; BTPairStatus: u8 state (0 idle, 2 PIN requested, 4 paired, 5 failed);
//          BTScanList, BTPairList: u8 count, per device u8 length, address, u8 length, name; other BT* sub-commands: u8 0 done, else 1;
//          ScanBtBleDevices: per device values 1 address (byte array), 2 RSSI (sbyte), 3 name; GetBleService: per service value
//          4 UUID (byte array), then per characteristic 6 UUID (byte array) and 7 properties (byte); values laid out as the statuses'
//   StartLogCapture 86, StopLogCapture 88: none -> 87, 89, empty; RequestLogs 90 -> Logs 91: the log captured between them, ASCII
//   StartReadAcc 48: u8 capture time in s (0: until stopped) -> 49: u8 0; StopReadAcc 50 -> 51, empty;
//   GetAccResult 52 -> 53: the samples recorded between start and stop, [i16 x][i16 y][i16 z] each, big-endian
// A request the device cannot carry out gets ErrorResponse 20 with an ASCII reason.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public sealed partial class FmbDevice
    {
        private const int MaxPayload = 0xFFFF;
        private const int AccSamplesPerSecond = 100;

        private readonly object _statusSync = new object();
        private readonly DateTime _startedAt = DateTime.UtcNow;
        private readonly StringBuilder _capturedLog = new StringBuilder();
        private readonly List<(short X, short Y, short Z)> _accSamples = new List<(short X, short Y, short Z)>();
        private Timer _logTimer;
        private int _logLines;
        private DateTime? _accStartedAt;
        private TimeSpan _accCaptureTime;
        private DateTime? _scanStartedAt;
        private string _pairingAddress;

        /// <summary>Replies of this area are sent with a wrong CRC (a damaged link).</summary>
        public bool BadCrcReplies { get; set; }

        // Internal status (GetStatusData)
        public ushort StatusProtocolVersion { get; } = 0x0102;
        public ulong StatusFeatures { get; } = 0x1F;
        private const bool GnssFix = true;
        /// <summary>
        /// The position is fixed here. Every status reply and every GPS log line reports this same
        /// point with a fix, 9 satellites and zero speed. A tracker in service reports what its
        /// receiver measures at the time.
        /// </summary>
        public double Latitude { get; } = 54.687157;
        public double Longitude { get; } = 25.279652;
        private const short Altitude = 112;
        private const ushort Speed = 0;
        private const byte Satellites = 9;
        public uint OperatorCode { get; } = 24602;
        public byte SignalLevel { get; } = 4;
        public string ServerIp { get; } = "192.0.2.10";
        public ushort ServerPort { get; } = 7000;
        private const bool ServerSocketOpen = true;
        private const uint SentRecords = 1520;
        public uint SentData { get; set; } = 48213;
        public uint ReceivedData { get; set; } = 1904;
        public ushort SentSms { get; set; } = 12;
        public ushort ReceivedSms { get; set; } = 3;

        // SD card: file name -> size in bytes; sizes in the statuses are in kB
        private const bool SdCardInserted = true;
        private const uint SdCardTotalSpace = 7_740_000;
        public IDictionary<string, uint> SdCardFiles { get; } = new Dictionary<string, uint>
        {
            ["records_0001.bin"] = 524_288,
            ["records_0002.bin"] = 131_072,
        };

        // I/O status (RequestIoInfo): id -> value; the digital outputs' values follow DigitalOutputs
        public IDictionary<ushort, object> IoStatus { get; } = new Dictionary<ushort, object>
        {
            [50000] = (byte)1,        // ignition
            [50010] = (byte)0,        // digital input 1
            [50020] = (ushort)12800,  // external voltage, mV
            [50030] = (byte)0,        // digital input 2
            [50040] = (ushort)0,      // analog input 1, mV
        };

        /// <summary>Output number -> (I/O status id, on).</summary>
        public IDictionary<int, (ushort IoId, bool On)> DigitalOutputs { get; } = new Dictionary<int, (ushort IoId, bool On)>
        {
            [1] = (50050, false),
            [2] = (50060, false),
        };

        public IDictionary<ushort, object> ObdStatus { get; } = new Dictionary<ushort, object>
        {
            [0x226] = "WVWZZZ1JZXW000001", // VIN
            [0x227] = (byte)6,             // OBD protocol
            [60000] = (ushort)850,         // engine RPM
            [60010] = (byte)0,             // vehicle speed
        };

        public IDictionary<ushort, object> LvcanStatus { get; } = new Dictionary<ushort, object>
        {
            [0x228] = (uint)1234,  // program number
            [0x229] = "LV-CAN200", // software version
            [61000] = (ushort)415, // fuel level, 0.1 l
        };

        public IList<byte> LlsFuelSensorIds { get; } = new List<byte> { 1, 2 };
        public IList<byte> DallasTemperatureSensorIds { get; } = new List<byte> { 0x28, 0x29, 0x2A };

        // The tracker's own Bluetooth radio: the devices around it, the PIN each asks for, the paired ones
        public bool Discoverable { get; private set; }
        private static readonly TimeSpan BluetoothScanDuration = TimeSpan.FromSeconds(10);
        public IList<(string Address, string Name, string Pin)> BluetoothNeighbours { get; } = new List<(string Address, string Name, string Pin)>
        {
            ("7C2F80A1B2C1", "OBDII", "1234"),
            ("7C2F80A1B2C2", "Handsfree", "0000"),
        };
        public IDictionary<string, string> DiscoveredDevices { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public IDictionary<string, string> PairedDevices { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte PairingState { get; private set; }

        public IList<BleDevice> BleDevices { get; } = new List<BleDevice>
        {
            new BleDevice(new byte[] { 0xC4, 0x4F, 0x33, 0x0A, 0x1B, 0x2C }, -58, "EYE SENSOR")
            {
                Services =
                {
                    [new byte[] { 0x18, 0x0F }] = new List<(byte[] Uuid, byte Properties)> { (new byte[] { 0x2A, 0x19 }, 0x12) },
                    [new byte[] { 0x18, 0x1A }] = new List<(byte[] Uuid, byte Properties)> { (new byte[] { 0x2A, 0x6E }, 0x12), (new byte[] { 0x2A, 0x6F }, 0x02) },
                },
            },
            new BleDevice(new byte[] { 0xD0, 0x12, 0x7E, 0x44, 0x90, 0x01 }, -81, "EYE BEACON")
            {
                Services = { [new byte[] { 0x18, 0x0A }] = new List<(byte[] Uuid, byte Properties)> { (new byte[] { 0x2A, 0x29 }, 0x02) } },
            },
        };

        // Capture
        private static readonly TimeSpan LogLineInterval = TimeSpan.FromMilliseconds(100);
        public bool LogCapturing { get; private set; }

        public string CapturedLog
        {
            get { lock (_statusSync) { return _capturedLog.ToString(); } }
        }

        public bool AccCapturing
        {
            get { lock (_statusSync) { return _accStartedAt.HasValue; } }
        }

        public IReadOnlyList<(short X, short Y, short Z)> AccSamples
        {
            get { lock (_statusSync) { return _accSamples.ToArray(); } }
        }

        partial void AddStatusHandlers()
        {
            _frameHandlers[0x0002] = request => StatusReply(request, 0x0003, StatusValues(request, InternalStatus()));
            _frameHandlers[0x0022] = request => StatusReply(request, 0x0023, StatusValues(request, IoStatusNow()));
            _frameHandlers[0x0024] = request => StatusReply(request, 0x0025, StatusValues(request, Snapshot(ObdStatus)));
            _frameHandlers[0x0026] = request => StatusReply(request, 0x0027, StatusValues(request, Snapshot(LvcanStatus)));
            _frameHandlers[0x0004] = request => ResetCounter(request, () => SentData = 0);
            _frameHandlers[0x0006] = request => ResetCounter(request, () => ReceivedData = 0);
            _frameHandlers[0x0008] = request => ResetCounter(request, () => SentSms = 0);
            _frameHandlers[0x000A] = request => ResetCounter(request, () => ReceivedSms = 0);
            _frameHandlers[0x000C] = FormatSdCard;
            _frameHandlers[0x0016] = request => SensorIds(request, LlsFuelSensorIds);
            _frameHandlers[0x0036] = request => SensorIds(request, DallasTemperatureSensorIds);
            _frameHandlers[0x002E] = ToggleDout;
            _frameHandlers[0x003C] = BluetoothControl;
            _frameHandlers[0x0056] = StartLogCapture;
            _frameHandlers[0x0058] = StopLogCapture;
            _frameHandlers[0x005A] = request => StatusReply(request, 0x005B, Encoding.ASCII.GetBytes(TailOf(CapturedLog)));
            _frameHandlers[0x0030] = StartAccCapture;
            _frameHandlers[0x0032] = StopAccCapture;
            _frameHandlers[0x0034] = request => StatusReply(request, 0x0035, AccSamplePayload());
        }

        private byte[] StatusReply(AdvancedRequest request, ushort responseId, byte[] payload)
        {
            byte[] frame = BuildFrame(request.RequestId, responseId, payload);
            if (BadCrcReplies)
            {
                frame[frame.Length - 1] ^= 0xFF;
            }
            return frame;
        }

        private byte[] StatusError(AdvancedRequest request, string reason)
        {
            return StatusReply(request, ErrorResponseId, Encoding.ASCII.GetBytes(reason));
        }

        // u8 status type (the request's CommandId), then the values
        private static byte[] StatusValues(AdvancedRequest request, IEnumerable<KeyValuePair<ushort, object>> values)
        {
            var payload = new List<byte> { (byte)request.CommandId };
            foreach (var value in values)
            {
                AppendValue(payload, value.Key, value.Value);
            }
            return payload.ToArray();
        }

        private List<KeyValuePair<ushort, object>> InternalStatus()
        {
            lock (_statusSync)
            {
                ulong used = SdCardFiles.Values.Aggregate(0ul, (sum, size) => sum + size) / 1024;
                var values = new Dictionary<ushort, object>
                {
                    [0x300] = HwVersion,
                    [0x301] = Imei,
                    [0x302] = FirmwareVersion,
                    [0x303] = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds,
                    [0x304] = (uint)(DateTime.UtcNow - _startedAt).TotalSeconds,
                    [0x305] = IoStatus.TryGetValue(50020, out var voltage) ? voltage : (ushort)0,
                    [0x306] = (ushort)4100,
                    [0x307] = (byte)100,
                    [0x309] = (byte)(SdCardInserted ? 1 : 0),
                    [0x30A] = SdCardInserted ? (uint)(SdCardTotalSpace - Math.Min(used, SdCardTotalSpace)) : 0u,
                    [0x30B] = SdCardInserted ? SdCardTotalSpace : 0u,
                    [0x100] = (byte)(GnssFix ? 1 : 0),
                    [0x101] = (byte)1,
                    [0x108] = Satellites,
                    [0x109] = Latitude,
                    [0x10A] = Longitude,
                    [0x10B] = Altitude,
                    [0x10C] = Speed,
                    [0x111] = GnssFix ? Satellites : (byte)0,
                    [0x200] = (byte)1,
                    [0x201] = Sim1State,
                    [0x202] = OperatorCode,
                    [0x203] = SignalLevel,
                    [0x204] = (byte)1,
                    [0x205] = (byte)(ServerSocketOpen ? 1 : 0),  // socket 0: status, type (0 TCP), IP, port, usage (AVL data)
                    [0x206] = (byte)0,
                    [0x207] = BitConverter.ToUInt32(IPAddress.Parse(ServerIp).GetAddressBytes(), 0),
                    [0x208] = ServerPort,
                    [0x224] = (byte)0,
                    [0x209] = (byte)0,                              // socket 1: closed
                    [0x21D] = SentRecords,
                    [0x220] = SentData,
                    [0x221] = ReceivedData,
                    [0x222] = SentSms,
                    [0x223] = ReceivedSms,
                    [0x30C] = (ushort)SpecId,
                    [0x30D] = StatusProtocolVersion,
                    [0x30E] = (byte)0,
                    [0x30F] = string.Concat(DigitalOutputs.OrderBy(output => output.Key).Select(output => output.Value.On ? '1' : '0')),
                    [0x310] = StatusFeatures,
                };
                return values.ToList();
            }
        }

        private List<KeyValuePair<ushort, object>> IoStatusNow()
        {
            lock (_statusSync)
            {
                var values = IoStatus.ToList();
                values.AddRange(DigitalOutputs.Values.Select(output => new KeyValuePair<ushort, object>(output.IoId, (byte)(output.On ? 1 : 0))));
                return values;
            }
        }

        private List<KeyValuePair<ushort, object>> Snapshot(IDictionary<ushort, object> values)
        {
            lock (_statusSync)
            {
                return values.ToList();
            }
        }

        private byte[] ResetCounter(AdvancedRequest request, Action reset)
        {
            lock (_statusSync)
            {
                reset();
            }
            return StatusReply(request, (ushort)(request.CommandId + 1), null);
        }

        private byte[] FormatSdCard(AdvancedRequest request)
        {
            lock (_statusSync)
            {
                if (!SdCardInserted)
                {
                    return StatusReply(request, 0x000F, null);
                }
                SdCardFiles.Clear();
            }
            return StatusReply(request, 0x000D, null);
        }

        private byte[] SensorIds(AdvancedRequest request, IList<byte> ids)
        {
            lock (_statusSync)
            {
                return StatusReply(request, (ushort)(request.CommandId + 1), ids.Concat(new byte[] { 0xFF }).ToArray());
            }
        }

        private byte[] ToggleDout(AdvancedRequest request)
        {
            if (request.Payload.Length != 2 || request.Payload[1] > 1)
            {
                return StatusError(request, "bad output request");
            }
            int output = request.Payload[0];
            lock (_statusSync)
            {
                if (!DigitalOutputs.TryGetValue(output, out var current))
                {
                    return StatusError(request, "unknown output " + output);
                }
                DigitalOutputs[output] = (current.IoId, request.Payload[1] == 1);
            }
            return StatusReply(request, 0x002F, request.Payload);
        }

        private byte[] BluetoothControl(AdvancedRequest request)
        {
            if (request.Payload.Length < 2)
            {
                return StatusError(request, "no Bluetooth sub-command");
            }
            ushort subcommand = (ushort)((request.Payload[0] << 8) | request.Payload[1]);
            byte[] argumentBytes = request.Payload.Skip(2).ToArray();
            string argument = Encoding.ASCII.GetString(argumentBytes);
            var reply = new List<byte> { request.Payload[0], request.Payload[1] };
            lock (_statusSync)
            {
                UpdateScan();
                switch (subcommand)
                {
                    case 0x003E: // BTControlDiscoverable
                        Discoverable = true;
                        reply.Add(0);
                        break;
                    case 0x0040: // BTScanStart
                        _scanStartedAt = DateTime.UtcNow;
                        DiscoveredDevices.Clear();
                        // Every neighbour counts as discovered the moment the scan starts, taken
                        // from the fixed BluetoothNeighbours list. A radio scan finds devices
                        // while it runs, so in this stub the scan list never grows during the
                        // scan.
                        foreach (var neighbour in BluetoothNeighbours)
                        {
                            DiscoveredDevices[neighbour.Address] = neighbour.Name;
                        }
                        reply.Add(0);
                        break;
                    case 0x0042: // BTScanStop
                        _scanStartedAt = null;
                        reply.Add(0);
                        break;
                    case 0x0044: // BTScanState
                        reply.Add((byte)(_scanStartedAt.HasValue ? 1 : 0));
                        break;
                    case 0x0046: // BTScanList
                        AppendDeviceList(reply, DiscoveredDevices);
                        break;
                    case 0x0048: // BTPairList
                        AppendDeviceList(reply, PairedDevices);
                        break;
                    case 0x004A: // BTPairStart
                        bool known = BluetoothNeighbours.Any(neighbour => string.Equals(neighbour.Address, argument, StringComparison.OrdinalIgnoreCase));
                        _pairingAddress = known ? argument : null;
                        PairingState = (byte)(known ? 2 : 5);
                        reply.Add((byte)(known ? 0 : 1));
                        break;
                    case 0x004C: // BTPairStatus
                        reply.Add(PairingState);
                        break;
                    case 0x004E: // BTEnterPin
                        var pairing = BluetoothNeighbours.FirstOrDefault(neighbour => _pairingAddress != null && string.Equals(neighbour.Address, _pairingAddress, StringComparison.OrdinalIgnoreCase));
                        bool paired = PairingState == 2 && pairing.Address != null && pairing.Pin == argument;
                        if (paired)
                        {
                            PairedDevices[pairing.Address] = pairing.Name;
                        }
                        PairingState = (byte)(paired ? 4 : 5);
                        _pairingAddress = null;
                        reply.Add((byte)(paired ? 0 : 1));
                        break;
                    case 0x0050: // BTPairClearAll
                        PairedDevices.Clear();
                        reply.Add(0);
                        break;
                    case 0x0052: // BTPairClear
                        reply.Add((byte)(PairedDevices.Remove(argument) ? 0 : 1));
                        break;
                    case 0x0018: // ScanBtBleDevices
                        // The BLE scan answers at once with the fixed BleDevices list and the same
                        // RSSI each time, not with what a radio currently hears.
                        foreach (var device in BleDevices)
                        {
                            AppendValue(reply, 1, device.Address);
                            AppendValue(reply, 2, device.Rssi);
                            AppendValue(reply, 3, device.Name);
                        }
                        break;
                    case 0x0054: // GetBleService
                        var bleDevice = BleDevices.FirstOrDefault(device => device.Address.SequenceEqual(argumentBytes));
                        if (bleDevice == null)
                        {
                            return StatusError(request, "unknown BLE device " + BitConverter.ToString(argumentBytes));
                        }
                        foreach (var service in bleDevice.Services)
                        {
                            AppendValue(reply, 4, service.Key);
                            foreach (var characteristic in service.Value)
                            {
                                AppendValue(reply, 6, characteristic.Uuid);
                                AppendValue(reply, 7, characteristic.Properties);
                            }
                        }
                        break;
                    default:
                        reply.Add(1);
                        break;
                }
            }
            return StatusReply(request, 0x003D, reply.ToArray());
        }

        // A scan ends by itself after BluetoothScanDuration.
        private void UpdateScan()
        {
            if (_scanStartedAt.HasValue && DateTime.UtcNow - _scanStartedAt.Value >= BluetoothScanDuration)
            {
                _scanStartedAt = null;
            }
        }

        private static void AppendDeviceList(List<byte> reply, IDictionary<string, string> devices)
        {
            reply.Add((byte)devices.Count);
            foreach (var device in devices)
            {
                AppendText(reply, device.Key);
                AppendText(reply, device.Value);
            }
        }

        private static void AppendText(List<byte> reply, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            reply.Add((byte)bytes.Length);
            reply.AddRange(bytes);
        }

        private byte[] StartLogCapture(AdvancedRequest request)
        {
            lock (_statusSync)
            {
                _capturedLog.Clear();
                _logLines = 0;
                LogCapturing = true;
                _logTimer?.Dispose();
                _logTimer = new Timer(_ => AppendLogLine(), null, TimeSpan.Zero, LogLineInterval);
            }
            return StatusReply(request, 0x0057, null);
        }

        private byte[] StopLogCapture(AdvancedRequest request)
        {
            lock (_statusSync)
            {
                LogCapturing = false;
                _logTimer?.Dispose();
                _logTimer = null;
            }
            return StatusReply(request, 0x0059, null);
        }

        // One line of the tracker's debug log, about what it is doing now.
        private void AppendLogLine()
        {
            lock (_statusSync)
            {
                if (!LogCapturing)
                {
                    return;
                }
                double uptime = (DateTime.UtcNow - _startedAt).TotalSeconds;
                string line;
                switch (_logLines++ % 3)
                {
                    case 0:
                        // The captured log is built from three fixed templates in turn, one line
                        // every LogLineInterval, not from a device's own debug output.
                        line = string.Format(CultureInfo.InvariantCulture, "[{0:0.000}] [GPS] fix: {1}, sats: {2}, lat: {3}, lon: {4}", uptime, GnssFix ? 1 : 0, Satellites, Latitude, Longitude);
                        break;
                    case 1:
                        line = string.Format(CultureInfo.InvariantCulture, "[{0:0.000}] [GSM] operator: {1}, signal: {2}, socket {3}:{4} {5}", uptime, OperatorCode, SignalLevel, ServerIp, ServerPort, ServerSocketOpen ? "open" : "closed");
                        break;
                    default:
                        line = string.Format(CultureInfo.InvariantCulture, "[{0:0.000}] [IO] {1}", uptime, string.Join(", ", IoStatusNow().Select(value => value.Key + ":" + value.Value)));
                        break;
                }
                _capturedLog.Append(line).Append("\r\n");
            }
        }

        private static string TailOf(string log)
        {
            return log.Length <= MaxPayload ? log : log.Substring(log.Length - MaxPayload);
        }

        private byte[] StartAccCapture(AdvancedRequest request)
        {
            lock (_statusSync)
            {
                _accSamples.Clear();
                _accStartedAt = DateTime.UtcNow;
                _accCaptureTime = TimeSpan.FromSeconds(request.Payload.Length > 0 ? request.Payload[0] : 0);
            }
            return StatusReply(request, 0x0031, new byte[] { 0 });
        }

        private byte[] StopAccCapture(AdvancedRequest request)
        {
            lock (_statusSync)
            {
                RecordAccSamples(DateTime.UtcNow);
                _accStartedAt = null;
            }
            return StatusReply(request, 0x0033, null);
        }

        private byte[] AccSamplePayload()
        {
            lock (_statusSync)
            {
                if (_accStartedAt.HasValue && _accCaptureTime > TimeSpan.Zero && DateTime.UtcNow - _accStartedAt.Value >= _accCaptureTime)
                {
                    RecordAccSamples(_accStartedAt.Value + _accCaptureTime);
                    _accStartedAt = null;
                }
                var payload = new List<byte>();
                foreach (var sample in _accSamples)
                {
                    payload.AddRange(BigEndian(BitConverter.GetBytes(sample.X)));
                    payload.AddRange(BigEndian(BitConverter.GetBytes(sample.Y)));
                    payload.AddRange(BigEndian(BitConverter.GetBytes(sample.Z)));
                }
                return payload.ToArray();
            }
        }

        // The samples (mg) of a tracker lying still and vibrating a little, AccSamplesPerSecond of them from the start until end.
        private void RecordAccSamples(DateTime end)
        {
            if (!_accStartedAt.HasValue)
            {
                return;
            }
            TimeSpan elapsed = end - _accStartedAt.Value;
            if (_accCaptureTime > TimeSpan.Zero && elapsed > _accCaptureTime)
            {
                elapsed = _accCaptureTime;
            }
            int count = Math.Min((int)(elapsed.TotalSeconds * AccSamplesPerSecond), MaxPayload / 6);
            for (int i = _accSamples.Count; i < count; i++)
            {
                // These samples are synthetic: small sine and cosine swings on x and y, and z near
                // 1000, identical for every capture. They are produced only when the capture is
                // stopped or its result is read, not as time passes.
                _accSamples.Add(((short)Math.Round(40 * Math.Sin(i * 0.3)), (short)Math.Round(25 * Math.Cos(i * 0.2)), (short)(1000 + (i % 7) - 3)));
            }
        }

        // [u16 id][u8 type][u8 length, strings and byte arrays only][value], big-endian; type bytes as ParameterTypeMap.
        private static void AppendValue(List<byte> payload, ushort id, object value)
        {
            byte type;
            byte[] bytes;
            switch (value)
            {
                case byte v: type = 0x00; bytes = new[] { v }; break;
                case sbyte v: type = 0x01; bytes = new[] { (byte)v }; break;
                case short v: type = 0x02; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case ushort v: type = 0x03; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case int v: type = 0x04; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case uint v: type = 0x05; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case long v: type = 0x06; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case ulong v: type = 0x07; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case float v: type = 0x08; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case double v: type = 0x09; bytes = BigEndian(BitConverter.GetBytes(v)); break;
                case string v: type = 0x10; bytes = Encoding.ASCII.GetBytes(v); break;
                case byte[] v: type = 0x11; bytes = v; break;
                default: throw new ArgumentException("No wire type for " + value?.GetType().Name);
            }
            payload.Add((byte)(id >> 8));
            payload.Add((byte)id);
            payload.Add(type);
            if (type >= 0x10)
            {
                payload.Add((byte)bytes.Length);
            }
            payload.AddRange(bytes);
        }

        private static byte[] BigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }

    /// <summary>A BLE device the tracker sees: its services (UUID -> characteristics with their properties).</summary>
    public sealed class BleDevice
    {
        public BleDevice(byte[] address, sbyte rssi, string name)
        {
            Address = address;
            Rssi = rssi;
            Name = name;
        }

        public byte[] Address { get; }
        public sbyte Rssi { get; }
        public string Name { get; }
        public IDictionary<byte[], List<(byte[] Uuid, byte Properties)>> Services { get; } = new Dictionary<byte[], List<(byte[] Uuid, byte Properties)>>();
    }
}

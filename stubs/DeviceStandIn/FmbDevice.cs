// Stands in for the FMB tracker (a device): it keeps state and answers from it over TCP on 127.0.0.1,
// speaking the text ("cfg") protocol and the binary advanced protocol ("FMBX" frames) as the
// configurator's response classes read them (InfoResponse, AdvancedResponse).
//
// Text: ASCII command ended by CR (a lone LF also ends it; empty lines are skipped); replies end with CR.
// Advanced request: "FMBX" | RequestId(4) | CommandId u16 | PayloadLength u16 | Payload | CRC16
// Advanced reply:   "FMBX" | RequestId(4, echoed) | ResponseId u16 | PayloadLength u16 | Payload | CRC16
// Big-endian; CRC-16/ARC (reflected 0xA001, init 0) over RequestId..Payload, sent big-endian.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public sealed partial class FmbDevice : IDisposable
    {
        public const ushort ErrorResponseId = 0x0014;
        private static readonly byte[] ProtocolId = { 0x46, 0x4D, 0x42, 0x58 }; // "FMBX"

        private readonly Dictionary<string, Func<string, string>> _textHandlers;
        private readonly Dictionary<ushort, Func<AdvancedRequest, byte[]>> _frameHandlers;
        private readonly List<string> _received = new List<string>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _sync = new object();
        private TcpListener _listener;
        private volatile bool _disposed;

        public FmbDevice()
        {
            // Text commands: name (text before the first ':', or the whole line) -> handler(arguments) -> reply or null.
            _textHandlers = new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase)
            {
                ["cfg_connect"] = args => { Connected = true; return "<CFG_CONNECT>\r"; },
                ["cfg_log_off"] = args => { LogEnabled = false; return "<LOG_OFF>\r"; },
                ["cfg_log_on"] = args => { LogEnabled = true; return null; },
                ["cfg_info"] = args => InfoReply(),
                ["cfg_disconnect"] = args => { Connected = false; return null; },
            };
            // Advanced commands: CommandId -> handler(request) -> bytes to send (one or more frames) or null.
            _frameHandlers = new Dictionary<ushort, Func<AdvancedRequest, byte[]>>();
            // Each area of the device adds its handlers in its own file.
            AddConfigurationHandlers();
            AddStatusHandlers();
            AddFileHandlers();
            AddBootloaderHandlers();
            AddRebootHandlers();
            AddSecurityHandlers();
        }

        partial void AddConfigurationHandlers();

        partial void AddStatusHandlers();

        partial void AddFileHandlers();

        partial void AddBootloaderHandlers();

        partial void AddSecurityHandlers();

        public string Imei { get; } = "356307042441013";
        public string FirmwareVersion { get; set; } = "03.27.07";
        private const string FirmwareRevision = "Rev_0";
        public string HwVersion { get; } = "FMB920";
        public string ConfigurationVersion { get; } = "1.0";
        public int SpecId { get; } = 1;
        /// <summary>The active SIM, from 0 (SIM 1), as cfg_info reports it and the security page reads it.</summary>
        public int ActiveSim { get; set; }
        public string Sim1State { get; set; } = "Ready";
        public string Sim2State { get; set; } = "Absent";
        public int SimPinRetryCount { get; set; } = 3;
        private const int SimPinState = 1;
        public int SimPinEnabled { get; set; } = 0;
        private const int IoRecordsEnabled = 1;
        private const ulong Features = 0xFFFF;

        /// <summary>When true the device reads (and logs) what the host sends but never answers.</summary>
        public bool Silent { get; set; }

        /// <summary>A text command (its name) the device carries out but never answers.</summary>
        public string Unanswered { get; set; }

        /// <summary>Debug log lines on/off (cfg_log_off / cfg_log_on). The stand-in never emits log lines.</summary>
        public bool LogEnabled { get; private set; } = true;

        /// <summary>Session flag: set by cfg_connect, cleared by cfg_disconnect.</summary>
        public bool Connected { get; private set; }

        public int Port { get; private set; }

        /// <summary>Number of TCP connections (links) accepted so far.</summary>
        public int ConnectionCount { get; private set; }

        /// <summary>What the host sent: text lines as received; frames as "FMBX:&lt;CommandId hex4&gt;:&lt;payload hex&gt;".</summary>
        public IReadOnlyList<string> ReceivedCommands
        {
            get { lock (_sync) { return _received.ToArray(); } }
        }

        public void Start()
        {
            if (_listener != null)
            {
                throw new InvalidOperationException("Already started.");
            }
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Factory.StartNew(AcceptLoop, TaskCreationOptions.LongRunning);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            try { _listener?.Stop(); } catch (SocketException) { }
            lock (_sync)
            {
                foreach (var client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (!_disposed)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                lock (_sync)
                {
                    if (_disposed)
                    {
                        client.Close();
                        return;
                    }
                    _clients.Add(client);
                    ConnectionCount++;
                }
                Task.Factory.StartNew(() => Serve(client), TaskCreationOptions.LongRunning);
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                while (!_disposed)
                {
                    int first = stream.ReadByte();
                    if (first < 0)
                    {
                        return;
                    }
                    // Match "FMBX" byte by byte; on a mismatch the bytes read so far start a text line.
                    var head = new List<byte> { (byte)first };
                    while (head.Count < 4 && head[head.Count - 1] == ProtocolId[head.Count - 1])
                    {
                        int next = stream.ReadByte();
                        if (next < 0)
                        {
                            return;
                        }
                        head.Add((byte)next);
                    }
                    bool isFrame = head.Count == 4 && head[3] == ProtocolId[3];
                    byte[] reply = isFrame ? HandleFrame(stream) : InBootloader ? ReceiveBlock(stream, head) : HandleText(stream, head);
                    if (reply != null && !Silent && !_disposed)
                    {
                        stream.Write(reply, 0, reply.Length);
                        stream.Flush();
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is EndOfStreamException)
            {
                // A closed link ends quietly.
            }
            finally
            {
                lock (_sync)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        private byte[] HandleText(Stream stream, List<byte> head)
        {
            var line = new List<byte>();
            foreach (var b in head)
            {
                if (b == '\r' || b == '\n')
                {
                    return HandleLine(Encoding.ASCII.GetString(line.ToArray()));
                }
                line.Add(b);
            }
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                if (b == '\r' || b == '\n')
                {
                    return HandleLine(Encoding.ASCII.GetString(line.ToArray()));
                }
                line.Add((byte)b);
            }
        }

        private byte[] HandleLine(string line)
        {
            if (line.Length == 0)
            {
                return null;
            }
            Log(line);
            int colon = line.IndexOf(':');
            string name = colon < 0 ? line : line.Substring(0, colon);
            string args = colon < 0 ? string.Empty : line.Substring(colon + 1);
            string reply = _textHandlers.TryGetValue(name.Trim(), out var handler) ? handler(args) : "<ERROR>:unknown command\r";
            return reply == null || name.Trim() == Unanswered ? null : Encoding.ASCII.GetBytes(reply);
        }

        private byte[] HandleFrame(Stream stream)
        {
            byte[] header = ReadExactly(stream, 8); // RequestId(4) CommandId(2) PayloadLength(2)
            int length = (header[6] << 8) | header[7];
            byte[] rest = ReadExactly(stream, length + 2);
            var covered = new byte[8 + length];
            Buffer.BlockCopy(header, 0, covered, 0, 8);
            Buffer.BlockCopy(rest, 0, covered, 8, length);
            ushort crc = (ushort)((rest[length] << 8) | rest[length + 1]);
            if (crc != Crc16(covered))
            {
                return null; // bad CRC: ignore the frame
            }
            var request = new AdvancedRequest(
                new[] { header[0], header[1], header[2], header[3] },
                (ushort)((header[4] << 8) | header[5]),
                CopyRange(covered, 8, length));
            Log(string.Format("FMBX:{0:X4}:{1}", request.CommandId, BitConverter.ToString(request.Payload).Replace("-", "")));
            return _frameHandlers.TryGetValue(request.CommandId, out var handler)
                ? handler(request)
                : BuildFrame(request.RequestId, ErrorResponseId, new byte[0]);
        }

        private string InfoReply()
        {
            var items = new object[]
            {
                FirmwareVersion, ConfigurationVersion, HwVersion, Imei, ActiveSim, Sim1State, Sim2State,
                SimPinRetryCount, SimPinState, SimPinEnabled, IoRecordsEnabled, SpecId, Features, FirmwareRevision,
            };
            var text = new StringBuilder();
            for (int i = 0; i < items.Length; i++)
            {
                text.Append("cfg_info:").Append(i + 1).Append(':')
                    .Append(Convert.ToString(items[i], CultureInfo.InvariantCulture)).Append('\r');
            }
            return text.ToString();
        }

        private void Log(string entry)
        {
            lock (_sync)
            {
                _received.Add(entry);
            }
        }

        /// <summary>Builds one reply frame: "FMBX" | RequestId | ResponseId | PayloadLength | Payload | CRC16.</summary>
        internal static byte[] BuildFrame(byte[] requestId, ushort responseId, byte[] payload)
        {
            payload = payload ?? new byte[0];
            var frame = new byte[14 + payload.Length];
            Buffer.BlockCopy(ProtocolId, 0, frame, 0, 4);
            Buffer.BlockCopy(requestId, 0, frame, 4, 4);
            frame[8] = (byte)(responseId >> 8);
            frame[9] = (byte)responseId;
            frame[10] = (byte)(payload.Length >> 8);
            frame[11] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 12, payload.Length);
            ushort crc = Crc16(CopyRange(frame, 4, 8 + payload.Length));
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            return frame;
        }

        /// <summary>CRC-16/ARC: reflected polynomial 0xA001, initial value 0.</summary>
        internal static ushort Crc16(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        private static byte[] CopyRange(byte[] source, int offset, int count)
        {
            var result = new byte[count];
            Buffer.BlockCopy(source, offset, result, 0, count);
            return result;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }

    /// <summary>One advanced-protocol request frame as the host sent it.</summary>
    internal sealed class AdvancedRequest
    {
        public AdvancedRequest(byte[] requestId, ushort commandId, byte[] payload)
        {
            RequestId = requestId;
            CommandId = commandId;
            Payload = payload;
        }

        public byte[] RequestId { get; }
        public ushort CommandId { get; }
        public byte[] Payload { get; }
    }
}

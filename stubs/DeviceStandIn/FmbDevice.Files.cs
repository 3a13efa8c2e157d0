// The file area of the device stand-in: an in-memory file system (certificate and key files in /cert, dump files in /dump,
// whose trace grows while the device runs) and the records it keeps. Advanced frames as in FmbDevice.cs; every reply echoes
// the request's RequestId. Request (CommandId: payload) -> reply (ResponseId: payload):
//   FileManagementRequest 40: u8 command, then parameters [i16 id][u8 type][u8 length, strings only][value], type bytes as
//       ParameterTypeMap; ids 1 path, 2 size, 3 packets, 4 chunk size, 5 CRC, 6 upload kind, 7 download kind.
//       -> FileManagementRequestResponse 41 in the same layout: 1 answer type (u8, the command), 2 return code (u8: 0 ok,
//          2 already there, 3 not found, 5 bad parameters), then
//     UploadFile 1 (1 file name, 2 size u32, 3 packets u32, 4 chunk size u16, 5 CRC u16 of the file, 6 kind u8: 0 root
//          certificate, 1 device certificate, 2 private key): 3 packets before an ACK u8, 4 packets u32, 5 chunk size u16;
//          return code 2 while a file of that kind is on the device
//     DownloadFile 2 with 1 path: 4 chunks u32, 5 chunk size u16, 6 file size u16, 7 CRC u32 (the CRC16 of the bytes sent),
//          followed by every chunk as FileFolderDataResponse 43: u32 chunk number (from 1) | bytes
//     DownloadFile 2 with 7 kind 2 root certificate, 3 device certificate, 4 private key: 9 the path of that file (code 3: none)
//     DownloadFile 2 with 7 kind 1 (continuous log): Ack 1 (u8 1), then 41 with 11 root directory, 8 number of files i16,
//          9 the name of each file
//     RemoveFile 0 with 1 path: the return code
//   FileDataPacket 42: u32 packet number (from 1) | data. Answered only at an ACK point (every "packets before an ACK" packets,
//       and the last): FileDataAckNack 45: u8 0 data ok, 1 file complete, 2 send again the packet whose number follows,
//       3 error; i32 packet number. The packet sent again on request is not answered.
//   FileFolderDataAckNack 44: u8 2 | i32 chunk -> that chunk again (43); u8 0 (all received) or 3 (failed) -> Ack 1 (u8 0),
//       the download ends.
//   GetTotalRecordsCount 16 -> TotalRecordsCountResponse 17: i16 bad records, i16 valid records
//   GetRecords 18 -> Ack 1 (u8 1 when a block of records follows, 0 when none is left), RecordsData 19: the next block, the
//       records one after the other as stored. The block stays until RemoveReadRecords 21 -> Ack 1 (u8 0) removes it.
// A request the device cannot carry out gets ErrorResponse 20 with an ASCII reason.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public sealed partial class FmbDevice
    {
        public const string CertificateFolder = "/cert";
        public const string DumpFolder = "/dump";
        public const string TraceDump = DumpFolder + "/trace.log";
        private const byte PacketsBeforeAck = 4;
        private const ushort DownloadChunkSize = 512;
        private const int RecordsPerBlock = 10;

        private readonly object _fileSync = new object();
        private readonly Dictionary<string, byte> _certificateKinds = new Dictionary<string, byte>(StringComparer.Ordinal); // path -> upload kind
        private FileUpload _upload;
        private byte[] _download;
        private int _recordsSent;

        /// <summary>The device's files: path -> content.</summary>
        public IDictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.Ordinal)
        {
            [DumpFolder + "/modem.dmp"] = Enumerable.Range(0, 3000).Select(i => (byte)(i * 31 + i / 97)).ToArray(),
            [TraceDump] = Encoding.ASCII.GetBytes("[0.000] [TRACE] boot\r\n"),
        };

        /// <summary>When set, the uploaded packet with this number is lost once on the way.</summary>
        public int? LosePacketOnce { get; set; }

        /// <summary>When set, the download chunk with this number is damaged once on the way (its frame's CRC is wrong).</summary>
        public int? DamageChunkOnce { get; set; }

        /// <summary>When true, files are read from flash with a byte changed: a download's bytes no longer match its CRC.</summary>
        public bool FlashReadError { get; set; }

        /// <summary>The records in the device's memory, oldest first, each as stored (an AVL record).</summary>
        public IList<byte[]> Records { get; } = Enumerable.Range(0, 23).Select(AvlRecord).ToList();

        partial void AddFileHandlers()
        {
            _frameHandlers[0x0028] = FileManagement;
            _frameHandlers[0x002A] = FileDataPacket;
            _frameHandlers[0x002C] = FileFolderDataAckNack;
            _frameHandlers[0x0010] = RecordsCount;
            _frameHandlers[0x0012] = GetRecords;
            _frameHandlers[0x0015] = RemoveReadRecords;
        }

        private byte[] FileManagement(AdvancedRequest request)
        {
            if (request.Payload.Length == 0)
            {
                return FileError(request, "no file-management command");
            }
            byte command = request.Payload[0];
            var parameters = ReadFileParameters(request.Payload);
            lock (_fileSync)
            {
                string path = Parameter(parameters, 1) as string;
                switch (command)
                {
                    case 0: // RemoveFile
                        bool removed = path != null && Files.Remove(path);
                        _certificateKinds.Remove(path ?? string.Empty);
                        return FileReply(request, command, (byte)(removed ? 0 : 3));
                    case 1: // UploadFile
                        return StartUpload(request, parameters, path);
                    case 2: // DownloadFile
                        if (path != null)
                        {
                            return StartDownload(request, path);
                        }
                        byte kind = Parameter(parameters, 7) is byte b ? b : (byte)0xFF;
                        if (kind == 1)
                        {
                            return DumpList(request);
                        }
                        if (kind < 2 || kind > 4)
                        {
                            return FileReply(request, command, 5);
                        }
                        string certificate = _certificateKinds.Where(file => file.Value + 2 == kind).Select(file => file.Key).FirstOrDefault();
                        return certificate == null ? FileReply(request, command, 3) : FileReply(request, command, 0, new KeyValuePair<ushort, object>(9, certificate));
                    default:
                        return FileReply(request, command, 5);
                }
            }
        }

        private byte[] StartUpload(AdvancedRequest request, Dictionary<short, object> parameters, string name)
        {
            if (name == null || name.Contains("/") || !(Parameter(parameters, 2) is uint size) || !(Parameter(parameters, 3) is uint packets)
                || !(Parameter(parameters, 4) is ushort chunk) || !(Parameter(parameters, 5) is ushort crc) || !(Parameter(parameters, 6) is byte kind)
                || kind > 2 || chunk == 0 || packets != (size + chunk - 1) / chunk)
            {
                return FileReply(request, 1, 5);
            }
            string path = CertificateFolder + "/" + name;
            if (_certificateKinds.ContainsValue(kind) || Files.ContainsKey(path))
            {
                return FileReply(request, 1, 2);
            }
            _upload = new FileUpload(path, kind, size, crc, new byte[packets][]);
            return FileReply(request, 1, 0, new KeyValuePair<ushort, object>(3, PacketsBeforeAck),
                new KeyValuePair<ushort, object>(4, packets), new KeyValuePair<ushort, object>(5, chunk));
        }

        private byte[] StartDownload(AdvancedRequest request, string path)
        {
            if (!Files.TryGetValue(path, out var stored))
            {
                return FileReply(request, 2, 3);
            }
            _download = stored.ToArray();
            if (FlashReadError && _download.Length > 0)
            {
                _download[_download.Length / 2] ^= 0x20;
            }
            int chunks = (_download.Length + DownloadChunkSize - 1) / DownloadChunkSize;
            var reply = new List<byte>(FileReply(request, 2, 0, new KeyValuePair<ushort, object>(4, (uint)chunks),
                new KeyValuePair<ushort, object>(5, DownloadChunkSize), new KeyValuePair<ushort, object>(6, (ushort)stored.Length),
                new KeyValuePair<ushort, object>(7, (uint)Crc16(stored))));
            for (int chunk = 1; chunk <= chunks; chunk++)
            {
                reply.AddRange(Chunk(request, chunk));
            }
            return reply.ToArray();
        }

        // u32 chunk number | the chunk's bytes, as FileFolderDataResponse
        private byte[] Chunk(AdvancedRequest request, int chunk)
        {
            int offset = (chunk - 1) * DownloadChunkSize;
            byte[] bytes = _download.Skip(offset).Take(DownloadChunkSize).ToArray();
            byte[] frame = BuildFrame(request.RequestId, 0x002B, new[] { (byte)(chunk >> 24), (byte)(chunk >> 16), (byte)(chunk >> 8), (byte)chunk }.Concat(bytes).ToArray());
            if (DamageChunkOnce == chunk)
            {
                DamageChunkOnce = null;
                frame[frame.Length - 1] ^= 0xFF;
            }
            return frame;
        }

        private byte[] DumpList(AdvancedRequest request)
        {
            var names = Files.Keys.Where(path => path.StartsWith(DumpFolder + "/", StringComparison.Ordinal))
                .Select(path => path.Substring(DumpFolder.Length + 1)).OrderBy(name => name, StringComparer.Ordinal).ToList();
            var values = new List<KeyValuePair<ushort, object>>
            {
                new KeyValuePair<ushort, object>(11, DumpFolder),
                new KeyValuePair<ushort, object>(8, (short)names.Count),
            };
            values.AddRange(names.Select(name => new KeyValuePair<ushort, object>(9, name)));
            return BuildFrame(request.RequestId, 0x0001, new byte[] { 1 }).Concat(FileReply(request, 2, 0, values.ToArray())).ToArray();
        }

        private byte[] FileDataPacket(AdvancedRequest request)
        {
            lock (_fileSync)
            {
                if (_upload == null || request.Payload.Length < 4)
                {
                    return FileError(request, "no file is being uploaded");
                }
                int number = (request.Payload[0] << 24) | (request.Payload[1] << 16) | (request.Payload[2] << 8) | request.Payload[3];
                if (number < 1 || number > _upload.Packets.Length)
                {
                    return AckNack(request, 3, number);
                }
                if (LosePacketOnce == number)
                {
                    LosePacketOnce = null;
                    return null;
                }
                _upload.Packets[number - 1] = request.Payload.Skip(4).ToArray();
                if (_upload.Requested == number)
                {
                    _upload.Requested = null;
                    Complete();
                    return null;
                }
                if (number % Math.Max(1, (int)PacketsBeforeAck) != 0 && number != _upload.Packets.Length)
                {
                    return null;
                }
                int missing = Array.FindIndex(_upload.Packets, 0, number, packet => packet == null) + 1;
                if (missing > 0)
                {
                    _upload.Requested = missing;
                    return AckNack(request, 2, missing);
                }
                if (number < _upload.Packets.Length)
                {
                    return AckNack(request, 0, number);
                }
                return AckNack(request, (byte)(Complete() ? 1 : 3), number);
            }
        }

        // Stores the uploaded file once every packet is there and it matches its size and CRC; a file that does not is dropped.
        private bool Complete()
        {
            if (_upload.Packets.Any(packet => packet == null))
            {
                return false;
            }
            byte[] file = _upload.Packets.SelectMany(packet => packet).ToArray();
            FileUpload upload = _upload;
            _upload = null;
            if (file.Length != upload.Size || Crc16(file) != upload.Crc)
            {
                return false;
            }
            Files[upload.Path] = file;
            _certificateKinds[upload.Path] = upload.Kind;
            return true;
        }

        private byte[] FileFolderDataAckNack(AdvancedRequest request)
        {
            lock (_fileSync)
            {
                byte status = request.Payload.Length > 0 ? request.Payload[0] : (byte)0xFF;
                if (status == 2 && request.Payload.Length == 5)
                {
                    int chunk = (request.Payload[1] << 24) | (request.Payload[2] << 16) | (request.Payload[3] << 8) | request.Payload[4];
                    bool known = _download != null && chunk >= 1 && (chunk - 1) * DownloadChunkSize < _download.Length;
                    return known ? Chunk(request, chunk) : FileError(request, "no such chunk " + chunk);
                }
                if (status != 0 && status != 3)
                {
                    return FileError(request, "bad file data status " + status);
                }
                _download = null;
                return BuildFrame(request.RequestId, 0x0001, new byte[] { 0 });
            }
        }

        private byte[] GetRecords(AdvancedRequest request)
        {
            lock (_fileSync)
            {
                _recordsSent = Math.Min(RecordsPerBlock, Records.Count);
                if (_recordsSent == 0)
                {
                    return BuildFrame(request.RequestId, 0x0001, new byte[] { 0 });
                }
                byte[] block = Records.Take(_recordsSent).SelectMany(record => record).ToArray();
                return BuildFrame(request.RequestId, 0x0001, new byte[] { 1 }).Concat(BuildFrame(request.RequestId, 0x0013, block)).ToArray();
            }
        }

        private byte[] RemoveReadRecords(AdvancedRequest request)
        {
            lock (_fileSync)
            {
                for (; _recordsSent > 0; _recordsSent--)
                {
                    Records.RemoveAt(0);
                }
            }
            return BuildFrame(request.RequestId, 0x0001, new byte[] { 0 });
        }

        // No bad records: i16 0, then the valid ones
        private byte[] RecordsCount(AdvancedRequest request)
        {
            lock (_fileSync)
            {
                return BuildFrame(request.RequestId, 0x0011, new byte[] { 0, 0, (byte)(Records.Count >> 8), (byte)Records.Count });
            }
        }

        // [1 answer type = command][2 return code] and the values, laid out as the file-management parsers read them
        private static byte[] FileReply(AdvancedRequest request, byte command, byte returnCode, params KeyValuePair<ushort, object>[] values)
        {
            var payload = new List<byte>();
            AppendValue(payload, 1, command);
            AppendValue(payload, 2, returnCode);
            foreach (var value in values)
            {
                AppendValue(payload, value.Key, value.Value);
            }
            return BuildFrame(request.RequestId, 0x0029, payload.ToArray());
        }

        private static byte[] AckNack(AdvancedRequest request, byte code, int packet)
        {
            return BuildFrame(request.RequestId, 0x002D, new[] { code, (byte)(packet >> 24), (byte)(packet >> 16), (byte)(packet >> 8), (byte)packet });
        }

        private static byte[] FileError(AdvancedRequest request, string reason)
        {
            return BuildFrame(request.RequestId, ErrorResponseId, Encoding.ASCII.GetBytes(reason));
        }

        private static object Parameter(Dictionary<short, object> parameters, short id)
        {
            return parameters.TryGetValue(id, out var value) ? value : null;
        }

        // [i16 id][u8 type][u8 length, strings and byte arrays][value] after the command byte -> id -> value
        private static Dictionary<short, object> ReadFileParameters(byte[] payload)
        {
            var parameters = new Dictionary<short, object>();
            for (int index = 1; index + 3 <= payload.Length;)
            {
                short id = (short)((payload[index] << 8) | payload[index + 1]);
                byte type = payload[index + 2];
                index += 3;
                int size = type >= 0x10 ? (index < payload.Length ? payload[index++] : 0) : new[] { 1, 1, 2, 2, 4, 4, 8, 8, 4, 8 }.ElementAtOrDefault(type);
                if (size == 0 && type < 0x10 || index + size > payload.Length)
                {
                    break;
                }
                ulong number = 0;
                for (int i = 0; i < size && type < 0x10; i++)
                {
                    number = (number << 8) | payload[index + i];
                }
                switch (type)
                {
                    case 0x00: parameters[id] = (byte)number; break;
                    case 0x02: parameters[id] = (short)number; break;
                    case 0x03: parameters[id] = (ushort)number; break;
                    case 0x05: parameters[id] = (uint)number; break;
                    case 0x10: parameters[id] = Encoding.ASCII.GetString(payload, index, size); break;
                    case 0x11: parameters[id] = payload.Skip(index).Take(size).ToArray(); break;
                    default: parameters[id] = number; break;
                }
                index += size;
            }
            return parameters;
        }

        // An AVL record (codec 8): timestamp ms u64, priority, longitude, latitude i32 (1e-7 degrees), altitude i16, angle u16,
        // satellites, speed u16, event I/O id, then no I/O elements.
        private static byte[] AvlRecord(int index)
        {
            long timestamp = 1_700_000_000_000L + index * 60_000L;
            int longitude = 252796520 + index * 150;
            int latitude = 546871570 + index * 90;
            var record = new List<byte>();
            record.AddRange(BigEndian(BitConverter.GetBytes(timestamp)));
            record.Add(0);
            record.AddRange(BigEndian(BitConverter.GetBytes(longitude)));
            record.AddRange(BigEndian(BitConverter.GetBytes(latitude)));
            record.AddRange(BigEndian(BitConverter.GetBytes((short)112)));
            record.AddRange(BigEndian(BitConverter.GetBytes((ushort)(index * 15 % 360))));
            record.Add(9);
            record.AddRange(BigEndian(BitConverter.GetBytes((ushort)(30 + index % 20))));
            record.AddRange(new byte[] { 0, 0, 0, 0, 0, 0 });
            return record.ToArray();
        }

        private sealed class FileUpload
        {
            public FileUpload(string path, byte kind, uint size, ushort crc, byte[][] packets)
            {
                Path = path;
                Kind = kind;
                Size = size;
                Crc = crc;
                Packets = packets;
            }

            public string Path { get; }
            public byte Kind { get; }
            public uint Size { get; }
            public ushort Crc { get; }
            public byte[][] Packets { get; }

            /// <summary>The packet the device asked to be sent again.</summary>
            public int? Requested { get; set; }
        }
    }
}

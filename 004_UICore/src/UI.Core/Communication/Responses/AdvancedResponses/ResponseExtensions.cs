/*
 * Turns raw replies into checked AdvancedResponse objects and decodes their payloads into typed
 * results. LinkExtensions passes every advanced read through ToAdvancedResponse. It checks the
 * frame length against the length field, builds the subclass for the response id, checks the CRC,
 * and then compares the id with what the caller expects. The other methods work on the payload of
 * an accepted frame: ToFileUploadResult goes through ReadParameters for typed parameter lists, and
 * ToBluetooth uses ReadString for length-prefixed text. The string methods split text payloads
 * into lines with SplitLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers.Enums.FileManagement;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;
using ResponseId = UI.Core.Helpers.Enums.AdvancedCommand.ResponseId;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// Conversions of replies. Payloads read here (the device stand-in writes them so):
    ///   BTControlResponse      u16 sub-command | u8 value (BTScanState: 1 running; BTPairStatus: the state; BTScanList/BTPairList: count,
    ///                          then per device u8 length, address, u8 length, name; other sub-commands: 0 = done, else an error code)
    ///   BLE scan / services    u16 sub-command | [u16 property][u8 type][u8 length if string or byte array][value]… (BleServicesParser);
    ///                          scan: per device 1 address (byte array), 2 RSSI, 3 name; services: 4 service UUID, 6 characteristic UUID, 7 properties
    ///   file upload (41)       the file-management reply: answer type 1, return code, 3 frames before ACK u8, 4 packets u32, 5 chunk size u16
    ///   dump file list         text: the root directory, then one file name a line ('\n')
    ///   certificate list       text: one "&lt;FileManagementRequestParameterDownloadValue&gt;:&lt;path&gt;" a line
    ///   frame counts           Ack (or the reply named by the caller) with a u8, u16 or u32 count
    /// </summary>
    public static class ResponseExtensions
    {
        /// <summary>
        /// A frame's length is 14 bytes plus its payload. The payload length is the u16 at offset
        /// 10, and the response id is the u16 at offset 8.
        /// </summary>
        private const int FrameOverhead = 14;

        public static Result<AdvancedResponse> ToAdvancedResponse(this ResponseBase response, params ResponseId[] expected)
        {
            if (response == null)
            {
                return Result.Fail<AdvancedResponse>("No response");
            }

            var bytes = response.Bytes;
            // The length must match exactly: a 3-byte payload needs a 17-byte frame with 00 03 at
            // offsets 10 and 11. Extra or missing bytes fail, and the message shows the frame in
            // hex.
            if (bytes.Length < FrameOverhead || bytes.Length != FrameOverhead + EndianBitConverter.ToUInt16(bytes, 10))
            {
                return Result.Fail<AdvancedResponse>($"Not an advanced frame: {BitConverter.ToString(bytes)}");
            }

            var responseId = (ResponseId)EndianBitConverter.ToUInt16(bytes, 8);
            var advancedResponse = Create(responseId, bytes);
            // IsValid is checked on the created object, so a bad CRC fails even when the id is
            // expected.
            if (!advancedResponse.IsValid)
            {
                return Result.Fail<AdvancedResponse>($"CRC of the {responseId} frame is invalid");
            }

            expected = expected ?? new ResponseId[0];
            // ErrorResponse fails with its ASCII payload as the message unless the caller lists
            // it. TrimEnd drops the trailing space when the payload is empty.
            if (responseId == ResponseId.ErrorResponse && !expected.Contains(ResponseId.ErrorResponse))
            {
                return Result.Fail<AdvancedResponse>($"The device answered with an error {Encoding.ASCII.GetString(advancedResponse.Payload)}".TrimEnd());
            }

            // With no expected ids, any other id passes. With some listed, Ack always passes
            // besides the listed ones.
            if (expected.Length > 0 && responseId != ResponseId.Ack && !expected.Contains(responseId))
            {
                return Result.Fail<AdvancedResponse>($"Unexpected response {responseId}, expected {string.Join(",", expected)}");
            }

            return Result.Ok(advancedResponse);
        }

        public static Result<int> ToAdditionalResponsesCount(this AdvancedResponse response, ResponseId responseId)
        {
            if (response == null)
            {
                return Result.Fail<int>("No response");
            }

            var ack = response as AckResponse;
            if (ack != null)
            {
                // An Ack carries the count itself in ResponseCount, whatever id the caller named.
                return Result.Ok(ack.ResponseCount);
            }

            if (response.ResponseId != responseId)
            {
                return Result.Fail<int>($"Expected a count in {responseId}, received {response.ResponseId}");
            }

            // Otherwise the payload itself is the count, 1, 2 or 4 bytes long, so 00 05 gives 5;
            // any other length fails.
            return AdvancedResponsePacketCountParser.Parse(response.Payload);
        }

        public static Result<BluetoothControlInfo> ToBluetooth(this AdvancedResponse response)
        {
            var payload = response.Payload;
            // Needs the u16 sub-command and one value byte.
            if (payload.Length < 3)
            {
                return Result.Fail<BluetoothControlInfo>("Bluetooth control response is too short");
            }

            var command = (int)CommandId.BTControl;
            var subcommand = (CommandId)EndianBitConverter.ToUInt16(payload, 0);
            // Its meaning depends on the sub-command: a running flag, a pairing state, a device
            // count, or 0 for success.
            var value = payload[2];
            switch (subcommand)
            {
                case CommandId.BTScanState:
                    return Result.Ok<BluetoothControlInfo>(new BluetoothControlInfoScanState(command, (int)subcommand, value != 0));
                case CommandId.BTPairStatus:
                    return Result.Ok<BluetoothControlInfo>(new BluetoothControlInfoPairingState(command, (int)subcommand, value));
                case CommandId.BTScanList:
                case CommandId.BTPairList:
                    var list = new BluetoothControlInfoDevList(command, (int)subcommand);
                    // Devices start after the three header bytes. Each is a length-prefixed
                    // address followed by a length-prefixed name, so 02 41 42 01 4E gives "AB"
                    // mapped to "N".
                    var index = 3;
                    for (var i = 0; i < value; i++)
                    {
                        var address = ReadString(payload, ref index);
                        var name = ReadString(payload, ref index);
                        if (address == null || name == null)
                        {
                            return Result.Fail<BluetoothControlInfo>("Bluetooth device list is too short");
                        }

                        // A repeated address keeps the last name read.
                        list.List[address] = name;
                    }

                    return Result.Ok<BluetoothControlInfo>(list);
                default:
                    // A value of 0 becomes true and any error code becomes false.
                    return Result.Ok<BluetoothControlInfo>(new BluetoothControlInfoDefault(command, (int)subcommand, value == 0));
            }
        }

        public static Result<List<ResponseValue>> ToResult(this AdvancedResponse response)
        {
            // Never returns a failure; the parser alone decides what the payload yields.
            return Result.Ok(new BleServicesParser(response).GetValue());
        }

        /// <summary>
        /// The reply as a plain response; of an advanced frame, its payload (the text of a TextCommand reply)
        /// </summary>
        public static Result<ResponseBase> ToResult(this ResponseBase response)
        {
            if (response == null)
            {
                return Result.Fail<ResponseBase>("No response");
            }

            var advancedResponse = response as AdvancedResponse;
            // Only the advanced frame's payload is kept, without its 14 overhead bytes. Any other
            // response passes through as the same object.
            return Result.Ok(advancedResponse != null ? new ResponseDefault(advancedResponse.Payload) : response);
        }

        public static Result<FileUploadInfo> ToFileUploadResult(this AdvancedResponse response)
        {
            var parameters = ReadParameters(response.Payload);
            // Parameter 1 must hold the UploadFile command code, otherwise the payload is not an
            // upload reply.
            if (!parameters.ContainsKey(1) || Convert.ToByte(parameters[1]) != (byte)FileManagementCommand.UploadFile)
            {
                return Result.Fail<FileUploadInfo>("Invalid file upload response");
            }

            // A missing return code counts as 1, so it fails like a refusal; only 0 continues.
            var returnCode = parameters.ContainsKey(2) ? Convert.ToByte(parameters[2]) : (byte)1;
            if (returnCode != 0)
            {
                return Result.Fail<FileUploadInfo>($"The device refused the file upload, return code {returnCode}");
            }

            if (!parameters.ContainsKey(3) || !parameters.ContainsKey(4) || !parameters.ContainsKey(5))
            {
                return Result.Fail<FileUploadInfo>("File upload response lacks its parameters");
            }

            // Argument order is packets (4), chunk size (5), frames before ACK (3). Each Convert
            // call throws OverflowException when the stored value is negative or too large for its
            // target, such as a chunk size stored as an int 70000.
            return Result.Ok(new FileUploadInfo(Convert.ToUInt32(parameters[4]), Convert.ToUInt16(parameters[5]), Convert.ToByte(parameters[3])));
        }

        public static FileDumpStructure ToFileDumpStructure(this string text)
        {
            var lines = SplitLines(text);
            // Null or empty text gives an empty root and no file names.
            var structure = new FileDumpStructure(lines.FirstOrDefault() ?? string.Empty);
            structure.FileNames.AddRange(lines.Skip(1));
            return structure;
        }

        public static List<CertificateInDeviceInfo> ToCertificateInDeviceInfo(this string text)
        {
            var certificates = new List<CertificateInDeviceInfo>();
            foreach (var line in SplitLines(text))
            {
                var separator = line.IndexOf(':');
                byte type;
                // Lines without a ':' after at least one character, or whose prefix is not a
                // number from 0 to 255, are skipped. "2:/a.pem" gives path "/a.pem" with type 2.
                if (separator > 0 && byte.TryParse(line.Substring(0, separator), out type))
                {
                    certificates.Add(new CertificateInDeviceInfo(line.Substring(separator + 1), (FileManagementRequestParameterDownloadValue)type));
                }
            }

            return certificates;
        }

        public static Result<List<AccResult>> ToAccResults(this List<ResponseValue> values)
        {
            var results = new List<AccResult>();
            foreach (var value in values)
            {
                // Each value must carry raw bytes, as RawDataResponse gives. The first other value
                // fails the whole list, and earlier results are dropped.
                var bytes = value.Data as byte[];
                if (bytes == null)
                {
                    return Result.Fail<List<AccResult>>("Accelerometer data is not raw data");
                }

                results.AddRange(AccResult.Parse(bytes));
            }

            return Result.Ok(results);
        }

        /// <summary>
        /// Reads [i16 id][u8 type][u8 length if string][value]… (ParameterTypeMap types) into id → value
        /// </summary>
        internal static Dictionary<short, object> ReadParameters(byte[] payload)
        {
            var parameters = new Dictionary<short, object>();
            var index = 0;
            // An entry needs at least the 3-byte id-and-type header to start; fewer leftover bytes
            // are ignored.
            while (index + 3 <= payload.Length)
            {
                // For example, 00 05, then a ushort type byte, then 01 00 stores id 5 with the
                // value 256.
                var id = EndianBitConverter.ToInt16(payload, index);
                var converter = ByteToValueConverterFactory.Default.Get(payload[index + 2]);
                index += 3;
                if (!converter.CanConvert)
                {
                    // An unknown type ends parsing, because its size cannot be known; the
                    // parameters read so far are kept.
                    break;
                }

                // Strings and byte arrays take their length from the next byte. If the payload
                // ends right after the header, size stays 0 and the value is empty.
                var size = converter.Size == 0 && index < payload.Length ? payload[index++] : converter.Size;
                if (index + size > payload.Length)
                {
                    // A value running past the payload ends parsing, and that value is not stored.
                    break;
                }

                var valueBytes = new byte[size];
                Buffer.BlockCopy(payload, index, valueBytes, 0, size);
                index += size;
                // A repeated id keeps the last value.
                parameters[id] = converter.Convert(valueBytes);
            }

            return parameters;
        }

        private static AdvancedResponse Create(ResponseId responseId, byte[] bytes)
        {
            switch (responseId)
            {
                case ResponseId.Ack:
                    return new AckResponse(bytes);
                case ResponseId.TotalRecordsCountResponse:
                case ResponseId.RecordsCount:
                    // Count replies become RecordsCountResponse only when the payload has at least
                    // 4 bytes, which makes a frame of 18 or more; shorter ones stay plain.
                    return bytes.Length >= FrameOverhead + 4 ? new RecordsCountResponse(bytes) : new AdvancedResponse(bytes);
                default:
                    return new AdvancedResponse(bytes);
            }
        }

        private static string ReadString(byte[] payload, ref int index)
        {
            // Checks that the length byte exists and that the text fits before moving index, so a
            // failed read returns null with index unchanged. At index 3 with a length byte of 2,
            // the payload needs at least 6 bytes.
            if (index >= payload.Length || index + 1 + payload[index] > payload.Length)
            {
                return null;
            }

            var length = payload[index++];
            var text = Encoding.ASCII.GetString(payload, index, length);
            index += length;
            return text;
        }

        private static List<string> SplitLines(string text)
        {
            // Null text gives an empty list. Carriage returns, spaces and NUL padding are trimmed
            // and blank lines dropped, so text ending lines with "\r\n" splits the same way as
            // "\n".
            return (text ?? string.Empty)
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim('\r', ' ', '\0'))
                .Where(line => line.Length > 0)
                .ToList();
        }
    }
}

/*
 * Sends a file to the device in two phases. UploadFile holds the connection semaphore while it
 * builds notification parameters from the file, sends a FileManagementRequest and parses the
 * device's reply into a FileUploadInfo. UploadFilePayload then walks the file in PayloadChunkSize
 * chunks, numbering packets from 1. Most packets go out through SendPacketToDevice without reading
 * a reply. Every NumberOfPacketsBeforeAck-th packet and the last one go through
 * HandleUploadingAck, which waits for the device's ACK/NACK code and may trigger a resend.
 * UploadFile must run first, because its FileUploadInfo sets the packet count, chunk size and ACK
 * spacing.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.IndividualComponents.Exceptions;
using SerialPortWrapper.Interfaces;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Exceptions;
using UI.Core.Communication.Handlers.Answers;
using UI.Core.Communication.Handlers.SoundingDeviceFile;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Interfaces.Commands;
using UI.Core.Communication.Models;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Communication.Responses.BasicResponses;
using UI.Core.Communication.Responses.GenericResponses;
using UI.Core.Communication.Services;
using UI.Core.EventMessenger;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Extensions;
using UI.Core.ViewModels;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;
using UI.Core.Communication.Events;

namespace UI.Core.Communication.ConnectionManagers
{
    /// <summary>
    /// Connection manager base class with all necessary methods for executing commands
    /// </summary>
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// Uploads file to device
        /// </summary>
        /// <param name="filePath">Path to a file which needs to be uploaded to device</param>
        /// <param name="cancellationToken">CancellationToken used to stop all operations regarding command execution</param>
        /// <returns>Information required for uploading file. Error if anything failed.</returns>
        public async Task<Result<FileUploadInfo>> UploadFile(string filePath, CancellationToken cancellationToken)
        {
            // The semaphore is held from parameter generation through reading the device's reply,
            // so no other command on this connection can write between the request and its
            // response. The finally block releases it on every return and on exceptions.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var commandParametersInfo = await CertificatesUtils.GenerateUploadNotificationParameters(filePath, cancellationToken).ConfigureAwait(false);
                // If parameters cannot be built from the file, the upload ends before anything is
                // written to Link.
                if (commandParametersInfo.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(commandParametersInfo.Error);
                }

                var parametersInfo = commandParametersInfo.Value;

                var uploadNotificationCommand =
                    _commandFactory.CreateCommand(
                        AdvancedCommand.CommandId.FileManagementRequest,
                        parametersInfo.CommandParameters.ToBytes(), 0).ToResult("Invalid command");

                Log.Info("Parsing device ACK to certificate file uploading");

                // The write, the response read and the UploadParser run as one chain.
                // uploadedBytes holds either the parsed value or the first failure, which the next
                // check returns.
                var uploadedBytes = await Link.WriteAsync(uploadNotificationCommand.Value, cancellationToken)
                    .OnSuccess(() => ReadAdvancedResponse(uploadNotificationCommand.Value, cancellationToken))
                    .OnSuccess(response => new UploadParser(response).GetValue())
                    .ConfigureAwait(false);

                if (uploadedBytes.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(uploadedBytes.Error);
                }

                Log.Info("ACK was successfully parsed");

                // Packet count and chunk size come from the locally built parameters, while the
                // third value is what UploadParser read from the device's reply.
                return Result.Ok(new FileUploadInfo(parametersInfo.ExpectedDataPackets, parametersInfo.PayloadChunkSize, uploadedBytes.Value));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Used after uploading notification in order to start file uploading. Method sends the file bytes to device in packets
        /// </summary>
        /// <param name="fileBytes">File converted to bytes</param>
        /// <param name="uploadInfo">Information required for uploading file</param>
        /// <param name="cancellationToken">CancellationToken used to stop all operations regarding file uploading (though it will be impossible to handle acknowledgement after that)</param>
        /// <returns>Result of uploading file.</returns>
        public async Task<Result> UploadFilePayload(byte[] fileBytes, FileUploadInfo uploadInfo,
            CancellationToken cancellationToken)
        {
            // offset advances by PayloadChunkSize after every packet, so packet k starts at
            // (k-1)*PayloadChunkSize; with a 200-byte chunk, packet 3 reads from byte 400.
            // expectedAckNack is the next packet number that must wait for a device reply.
            int offset = 0;
            int expectedAckNack = uploadInfo.NumberOfPacketsBeforeAck;

            // Send packets with data, expecting ACK/NACK in return
            for (int packetNumber = 1; packetNumber <= uploadInfo.ExpectedDataPackets; packetNumber++)
            {
                // Cancellation is only checked between packets; a send already in progress is left
                // to the token passed into it.
                if (cancellationToken.IsCancellationRequested)
                    return Result.Fail("Certificates uploading was cancelled");

                // The packet number is converted to big-endian here, and SendPacketToDevice writes
                // these bytes as stored, so packet 3 goes out as 00 00 00 03 on any host.
                int networkPacketNumber = IPAddress.HostToNetworkOrder(packetNumber);

                // Progress is published before the packet is sent, so a packet that then fails has
                // already been reported as current.
                Messenger.Instance.Send(new CertificatesUploadingChunkEventArgs(packetNumber, (int)uploadInfo.ExpectedDataPackets));

                // With NumberOfPacketsBeforeAck = 4 and 10 packets, packets 1-3, 5-7 and 9 are
                // sent without reading, while 4, 8 and 10 wait for an ACK. If
                // NumberOfPacketsBeforeAck is 0, expectedAckNack stays 0 and only the last packet
                // waits.
                if (packetNumber != uploadInfo.ExpectedDataPackets && packetNumber != expectedAckNack)
                {
                    int bytesToTake = DetermineBytesToTake(fileBytes.Length, offset, uploadInfo.PayloadChunkSize);

                    var packetResult = await SendPacketToDevice(networkPacketNumber, fileBytes.Skip(offset).Take(bytesToTake).ToArray(), cancellationToken).ConfigureAwait(false);

                    if (packetResult.IsFailure)
                        return packetResult;
                }
                else
                {
                    var ackHandlingResult = await HandleUploadingAck(fileBytes, uploadInfo, networkPacketNumber, offset,
                        cancellationToken).ConfigureAwait(false);

                    if (ackHandlingResult.IsFailure)
                        return ackHandlingResult;
                }

                // The target moves only after it is reached, which keeps the spacing fixed, so 4
                // becomes 8, then 12.
                if (packetNumber == expectedAckNack)
                {
                    expectedAckNack += uploadInfo.NumberOfPacketsBeforeAck;
                }

                offset += uploadInfo.PayloadChunkSize;
            }

            return Result.Ok();
        }
        
        /// <summary>
        /// Handles ACK of file uploading
        /// </summary>
        /// <param name="fileBytes">File converted to bytes</param>
        /// <param name="uploadInfo">Information required for uploading file</param>
        /// <param name="packetNumber">Number of packet that device has to acknowledge</param>
        /// <param name="offset">Offset of the packet data in the file</param>
        /// <param name="cancellationToken">CancellationToken used to stop all operations regarding command execution</param>
        /// <returns>Result of handling ACK sent by device</returns>
        private async Task<Result> HandleUploadingAck(byte[] fileBytes, FileUploadInfo uploadInfo, int packetNumber, int offset,
            CancellationToken cancellationToken)
        {
            Log.Info("Handling uploading ACK from device");

            // The acknowledged packet carries its own chunk of data, taken from the same offset
            // the loop computed.
            int bytesToTake = DetermineBytesToTake(fileBytes.Length, offset, uploadInfo.PayloadChunkSize);

            byte[] data = new byte[bytesToTake];
            Array.Copy(fileBytes, offset, data, 0, bytesToTake);

            var ackResult = await SendPacketToDevice(packetNumber, data, cancellationToken, true).ConfigureAwait(false);

            if (ackResult.IsFailure)
                return Result.Fail(ackResult.Error);

            var ackInfo = ackResult.Value;

            // DataOk and FinishDataOk both count as success; the loop's packet count, not the
            // return code, decides when the upload is over.
            switch (ackInfo.ReturnCode)
            {
                case (byte)FileDataAckNackReturnCode.DataOk:
                    return Result.Ok();
                case (byte)FileDataAckNackReturnCode.FinishDataOk:
                    return Result.Ok();
                case (byte)FileDataAckNackReturnCode.DataPacketToResend:
                    // The device names the packet it wants again. ResendRequestedPacket gets the
                    // whole file and the chunk size to locate it, and only its failure is passed
                    // on.
                    var secondAck = await ResendRequestedPacket(fileBytes, uploadInfo.PayloadChunkSize,
                            ackInfo.PacketNumberToResend, cancellationToken)
                        .ConfigureAwait(false);

                    return secondAck.IsSuccess ? Result.Ok() : Result.Fail(secondAck.Error);
                // DataError and any unknown code end the upload with a failure; the unknown case
                // puts the raw byte value in the message.
                case (byte) FileDataAckNackReturnCode.DataError:
                    return Result.Fail(
                        "Device returned DATA_ERROR as file data ACK/NACK. Uploading is finished, however, unsuccessfully");
                default:
                    return Result.Fail(
                        $"Device returned unexpected code as file data ACK/NACK. Code number: {ackInfo.ReturnCode}");
            }

        }

        /// <summary>
        /// Frames a packet as a four-byte packet number followed by the chunk data. It then sends
        /// it either waiting for the device's ACK/NACK or without reading anything back.
        /// </summary>
        private async Task<Result<FileDataAckNackInfo>> SendPacketToDevice(int currentPacket, byte[] data, CancellationToken cancellationToken, bool expectingAck = false)
        {
            // BitConverter uses host byte order, which is why callers pass a number already
            // converted by HostToNetworkOrder. GetBytes on an int always yields four bytes ahead
            // of the data.
            byte[] packetNumberBytes = BitConverter.GetBytes(currentPacket);
            byte[] payload = new byte[packetNumberBytes.Length + data.Length];

            Buffer.BlockCopy(packetNumberBytes, 0, payload, 0, packetNumberBytes.Length);
            Buffer.BlockCopy(data, 0, payload, packetNumberBytes.Length, data.Length);

            // Only packets that expect a reply read one. The reply is parsed into a
            // FileDataAckNackInfo whose ReturnCode and PacketNumberToResend drive
            // HandleUploadingAck.
            if (expectingAck)
            {
                var sendResult = await ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId.FileDataPacket, payload, cancellationToken)
                    .OnSuccess(advancedResponse => new FileDataAckNackPacketParser(advancedResponse).GetValue()).ConfigureAwait(false);

                return sendResult;
            }
            else
            {
                // No reply is read here. UploadFilePayload only checks IsFailure on this path, so
                // the zero-valued info returned on success is never inspected.
                var sendResult = await ExecuteAdvancedCommandWithoutReading(AdvancedCommand.CommandId.FileDataPacket, payload, cancellationToken).ConfigureAwait(false);

                return sendResult.IsSuccess
                    ? Result.Ok(new FileDataAckNackInfo(0, 0))
                    : Result.Fail<FileDataAckNackInfo>(sendResult.Error);
            }
        }
    }
}

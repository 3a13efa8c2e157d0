/*
 * Drives a firmware update over a caller-supplied stream. The constructor loads the firmware
 * container from the configured file and builds the device descriptor, connection and operation
 * factory. Validate then runs three checks, and Update enters UART boot mode, builds packets and
 * sends the first packet, the data packets, an end-of-transmission marker and the last packet.
 * Every step goes through OperationFactory.Execute together with the TransmissionState it stands
 * for, and the first result that is not Ok is returned at once. Events from the factory and
 * progress reports are re-raised through this class's own event. Only Validate checks that the
 * connection is ready.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Functional;
using Jalterex.Firmware.Configuration;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Events;
using Jalterex.Firmware.Operations;
using Jalterex.Firmware.YModem;

namespace Jalterex.Firmware
{

    public class FirmwareUpdater
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FirmwareUpdater));
        private readonly Device _device;
        private readonly Connections.Connection _connection;
        private readonly FileInfo _fileInfo;
        private readonly FrameContainer _container;
        private readonly OperationFactory _operationFactory;
        private readonly FirmwareConfiguration _firmwareConfiguration;
        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does not throw.
        /// </summary>
        public event TransmissionEventHandler OnTransmissionStateChanged = delegate { };

        public FirmwareUpdater(FirmwareConfiguration firmwareConfiguration, Stream stream,  DeviceType deviceType = DeviceType.FMB)
        {
            _firmwareConfiguration = firmwareConfiguration;
            // On a missing path or a nonexistent file, the constructor logs and returns early. The
            // file info, device, connection, factory and container then all stay null, and
            // Validate answers CantReadWrite because _connection is null.
            if (string.IsNullOrEmpty(_firmwareConfiguration.FilePath))
            {
                Log.ErrorFormat("Firmware filepath not supplied");
                return;
            }
            if (!File.Exists(_firmwareConfiguration.FilePath))
            {
                Log.ErrorFormat("Firmware do not exist. {0}", _firmwareConfiguration.FilePath);
                return;
            }
            _fileInfo = new FileInfo(_firmwareConfiguration.FilePath);
            _device = Device.Create(deviceType, _firmwareConfiguration.CurrentImei, _firmwareConfiguration.CurrentFirmwareVersion);
            _connection = new Connections.Connection(stream);
            _operationFactory = new OperationFactory();
            // Re-raises each factory event through this class's event, so handlers attached to the
            // updater after construction still receive them.
            _operationFactory.OnTransmissionStateChanged += (s, a) => { OnTransmissionStateChanged(s, a); };
            // A container that fails to load is only logged. _container stays null while every
            // other field is already set, and the instance is still created.
            try
            {
                _container = ContainerLoader.FromFile(_fileInfo.FullName);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Invalid firmware: {0}. {1}", _firmwareConfiguration.FilePath, e);
            }
        }


        public async Task<FirmwareUpdateResult> Validate(CancellationToken cancellationToken)
        {
            // Covers both an updater whose constructor returned early and a stream that cannot
            // both read and write.
            if (_connection == null || !_connection.IsReady)
            {
                Log.Error("Connection object is either null or stream does not allow to read and/or write");
                return new FirmwareUpdateResult(FirmwareUpdateResultType.CantReadWrite);
            }

            // Reports Initializing with progress 0 before any validation operation runs.
            OnTransmissionStateChanged(this,
                    new TransmissionEventArgs(TransmissionState.Initializing, TransmissionType.Firmware, 0));


            // Checks the loaded container against the device. The two device-facing checks below
            // run only if this one returns Ok.
            FirmwareUpdateResult result = await _operationFactory.Execute(
                        new ValidationOperation(_container, _device),
                        TransmissionState.TransmissionValidated, cancellationToken);

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                return result;
            }

            // Asks the device over the connection whether it accepts this firmware.
            result = await _operationFactory.Execute(new TryCheckDeviceAcceptFirmwareOperation(_container, _device, _connection),
                                        TransmissionState.TransmissionAccepted, cancellationToken);

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                return result;
            }

            // Checks the UART boot-mode status last. A failure here still stops Validate before it
            // returns Ok.
            result = await _operationFactory.Execute(new UartBootModeCheckStatusOperation(_connection),
                                         TransmissionState.TransmissionUartCkecked, cancellationToken);

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                return result;
            }

            return FirmwareUpdateResult.Ok();
        }

        public async Task<FirmwareUpdateResult> Update(CancellationToken cancellationToken)
        {
            // Puts the device into UART boot mode before any packet is built or sent. A non-Ok
            // result ends Update immediately.
            FirmwareUpdateResult result = await _operationFactory.Execute(new UartBootModeSetOperation(_connection),
            TransmissionState.UARTBootModeEntered,cancellationToken);

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                return result;
            }

            var buildPacketsOperation = new BuildPacketsOperation(_container, _device, _fileInfo);

            // The generic Execute returns a Result rather than a FirmwareUpdateResult. On failure
            // the detail is replaced by the single UpdatedFailedBuildPackets type.
            Result<List<PacketBuffer>> buildPacketResult = await _operationFactory.Execute(buildPacketsOperation,
                TransmissionState.PacketsBuilded, cancellationToken);

            if (buildPacketResult.IsFailure)
            {
                return new FirmwareUpdateResult(FirmwareUpdateResultType.UpdatedFailedBuildPackets);
            }

            // The same packet list is handed to the first-packet, bulk and last-packet operations.
            var packets = buildPacketResult.Value;

            result = await _operationFactory.Execute(new SendFirstPacketOperation(_connection, packets),
                TransmissionState.TransmissionStarted, cancellationToken);
            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                Log.Error("First FW packet was not sent successfully");
                return result;
            }

            // ReportProgress is passed in so the bulk send can raise progress events while it
            // transfers.
            result = await _operationFactory.Execute(new SendPacketsOperation(_connection, packets, ReportProgress),
                TransmissionState.TransmissionDataTransmited, cancellationToken);

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                Log.Error("FW packets were not sent successfully");
                return result;
            }
            // The end-of-transmission marker is sent after the data packets and before the last
            // packet, following the YModem flow this update uses.
            result = await _operationFactory.Execute(new EndOfTransmissionSetOperation(_connection),
                TransmissionState.TransmissionEnded,cancellationToken);

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                Log.Error("EndOfTransmission packet was not sent successfully");
                return result;
            }

            result = await _operationFactory.Execute(new SendLastPacketOperation(_connection, packets),
                TransmissionState.FileTransmitted,cancellationToken);

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                Log.Error("Last FW packet was not sent successfully");
                return result;
            }

            return new FirmwareUpdateResult(FirmwareUpdateResultType.Ok);
        }

        /// <summary>
        /// Raises progress with a null sender, unlike the Initializing event in Validate, which
        /// passes this.
        /// </summary>
        private void ReportProgress(int progress)
        {
            OnTransmissionStateChanged(null, new TransmissionEventArgs(TransmissionState.TransmissionProgressChanged,
                TransmissionType.Firmware, progress));
        }
    }
}

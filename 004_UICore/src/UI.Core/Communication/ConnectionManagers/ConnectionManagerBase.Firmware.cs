using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;
using Jalterex.Firmware.Configuration;
using Jalterex.Firmware.Conventions;
using UI.Core.Communication.Interfaces;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// Downloads a firmware onto currently connected device based on parameters passed in firmware configuration
        /// </summary>
        /// <param name="firmwareConfiguration">Basic configuration model for firmware</param>
        /// <param name="cancellationToken">A token to cancel the whole update operation. Each subsequent task will be cancelled after this token gets cancelled</param>
        public async Task<FirmwareUpdateResult> DownloadFirmware(FirmwareConfiguration firmwareConfiguration, CancellationToken cancellationToken)
        {
            // The semaphore is taken before the updater is created, so the finally block always
            // releases it and no other link operation can run during the update.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            FirmwareUpdater firmwareUpdater = null;
            try
            {
                firmwareUpdater = new FirmwareUpdater(firmwareConfiguration, Link.Stream, DeviceType.Tms);
                firmwareUpdater.OnTransmissionStateChanged += OnTransmissionStateChanged;
                var updateResult = await firmwareUpdater.Validate(cancellationToken).ConfigureAwait(false);
                // The update runs only after validation returns Ok; any other validation result is
                // returned as is and the update is never started.
                if (updateResult.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
                {
                    return updateResult;
                }
                updateResult = await firmwareUpdater.Update(cancellationToken).ConfigureAwait(false);
                return updateResult;
            }
            finally
            {
                // The handler is removed on every path, including failed validation, cancellation
                // and exceptions, so this updater's progress events stop reaching this manager.
                if (firmwareUpdater != null)
                {
                    firmwareUpdater.OnTransmissionStateChanged -= OnTransmissionStateChanged;
                }
                _semaphore.Release();
            }
        }
    }
}

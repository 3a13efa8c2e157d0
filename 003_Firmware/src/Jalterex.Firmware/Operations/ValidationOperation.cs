/*
 * Checks, before any device traffic, that a firmware image was loaded and that the target device
 * type is known, failing with InvalidFirmware otherwise.
 */
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.Operations
{
    internal class ValidationOperation : IOperation
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ValidationOperation));
        private readonly FrameContainer _container;
        private readonly Device _device;

        public ValidationOperation(FrameContainer container, Device device)
        {
            _container = container;
            _device = device;
        }

        /// <summary>
        /// Runs synchronously and does not read the cancellation token. The container is checked
        /// first, so when both are missing the result carries no device.
        /// </summary>
        public Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            if (_container == null || _container.Image == null || _container.Image.Length == 0)
            {
                Log.Error("Firmware container was not loaded");
                return TaskEx.FromResult(new FirmwareUpdateResult(FirmwareUpdateResultType.InvalidFirmware));
            }

            if (_device == null || _device.Type == DeviceType.NoDevice)
            {
                Log.Error("Device type is unknown");
                // The device, which may be null, is attached to the failure as its detail.
                return TaskEx.FromResult(new FirmwareUpdateResult(FirmwareUpdateResultType.InvalidFirmware, _device));
            }

            return TaskEx.FromResult(FirmwareUpdateResult.Ok());
        }
    }
}

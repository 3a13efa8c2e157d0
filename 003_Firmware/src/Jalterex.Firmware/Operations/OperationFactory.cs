/*
 * Runs one firmware-update step at a time and turns its outcome into a uniform result. A token
 * that is already cancelled skips the step, and an exception becomes a failure with its message
 * logged. Only a successful step raises OnTransmissionStateChanged, with the state the caller
 * names. The caller decides the order of the steps and which progress state each one stands for;
 * the factory keeps no record of earlier steps.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Events;
using Jalterex.Functional;

namespace Jalterex.Firmware.Operations
{
    internal class OperationFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OperationFactory));

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check when nobody subscribes.
        /// </summary>
        public event TransmissionEventHandler OnTransmissionStateChanged = delegate { };

        public async Task<FirmwareUpdateResult> Execute(IOperation operation, TransmissionState transmissionState,
            CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new FirmwareUpdateResult(FirmwareUpdateResultType.Cancelled);
            }

            FirmwareUpdateResult result;
            try
            {
                result = await operation.Execute(cancellationToken);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0} failed", operation.GetType().Name), e);
                return new FirmwareUpdateResult(FirmwareUpdateResultType.GeneralTransmissionError, e);
            }

            if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                Log.ErrorFormat("{0} failed: {1} {2}", operation.GetType().Name, result.FirmwareUpdateResultType,
                    result.InternalResult);
                // A failure seen after the token was cancelled is reported as Cancelled instead of
                // as the step's own error type; the step's error is still logged above.
                return cancellationToken.IsCancellationRequested
                    ? new FirmwareUpdateResult(FirmwareUpdateResultType.Cancelled)
                    : result;
            }

            OnTransmissionStateChanged(this, new TransmissionEventArgs(transmissionState, TransmissionType.Firmware));
            return result;
        }

        public async Task<Result<T>> Execute<T>(IOperation<T> operation, TransmissionState transmissionState,
            CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Result.Fail<T>("Firmware update cancelled");
            }

            Result<T> result;
            try
            {
                result = await operation.Execute(cancellationToken);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0} failed", operation.GetType().Name), e);
                return Result.Fail<T>(e.Message);
            }

            // Unlike the non-generic overload, a failure here is returned as it is even when
            // cancellation is pending.
            if (result.IsFailure)
            {
                Log.ErrorFormat("{0} failed: {1}", operation.GetType().Name, result.Error);
                return result;
            }

            OnTransmissionStateChanged(this, new TransmissionEventArgs(transmissionState, TransmissionType.Firmware));
            return result;
        }
    }
}

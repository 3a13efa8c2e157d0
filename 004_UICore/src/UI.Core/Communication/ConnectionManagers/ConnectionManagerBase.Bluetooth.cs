/*
 * Sends Bluetooth control requests over the shared Link and turns the replies into
 * BluetoothControlInfo results. Each public method takes _semaphore, writes one
 * BluetoothControlCommand, reads one response under the Timeout limit, converts it with
 * GetBluetoothControlInfo, and releases the semaphore. Because every method holds the same
 * semaphore for its whole write-and-read exchange, one request's reply cannot be read by a
 * different request on this connection manager. The methods differ only in how the command is
 * built: either the caller supplies it, or a BtPair or BtCtrl operation is combined with an
 * optional string argument.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Exceptions;
using BluetoothControlCommands = UI.Core.Communication.Commands.BluetoothControlCommands;

namespace UI.Core.Communication.ConnectionManagers {
    public abstract partial class ConnectionManagerBase {
        #region Public members

        /// <summary>
        /// Sends the caller's prebuilt command unchanged; the other methods in this file build
        /// their own command before running the same exchange.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> SendBluetoothControlCommandAsync(
            BluetoothControlCommands.BluetoothControlCommand bluetoothControlCommand, CancellationToken cancellationToken) {
            // The wait takes no cancellation token, so cancellation only reaches the write and the
            // read, not the wait for the semaphore.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                // The read runs as an OnSuccess continuation of the write and receives the single
                // byte 0xD. The read is bounded by Timeout and by the caller's token, and its
                // reply then goes to GetBluetoothControlInfo.
                return await
                    Link.WriteAsync(bluetoothControlCommand, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, new byte[] {0xD}), Timeout, "Timeout", cancellationToken).ToResult("Failed to control bluetooth"))
                        .OnSuccess(GetBluetoothControlInfo)
                        .ToResult("Failed to get response")
                        .ConfigureAwait(false);
            }
            finally {
                // Release happens in finally, so a failed, timed-out or cancelled exchange still
                // frees the semaphore for later calls.
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> SendBluetoothPairStatusRequestAsync(CancellationToken cancellationToken) {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // A pairing-status query carries no argument, so null is passed.
                var bluetoothControlCommand = BluetoothControlCommands.BluetoothControlCommand.Create(
                    BluetoothControlCommands.BtPair.GetPairingStatus, null); 
                return await
                    Link.WriteAsync(bluetoothControlCommand, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, new byte[] { 0xD }), Timeout, "Timeout", cancellationToken).ToResult("Failed to control bluetooth"))
                        .OnSuccess(GetBluetoothControlInfo)
                        .ToResult("Failed to get response")
                        .ConfigureAwait(false);
            }
            finally
            {
                // Released on every exit path, matching the single WaitAsync above.
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> SendBluetoothPinAsync(string pin, CancellationToken cancellationToken) {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                // The pin is passed through as the command argument without any check here.
                var bluetoothControlCommand = BluetoothControlCommands.BluetoothControlCommand.Create(
                    BluetoothControlCommands.BtPair.EnterPin, pin);
                return await
                    Link.WriteAsync(bluetoothControlCommand, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, new byte[] {0xD}), Timeout, "Timeout", cancellationToken).ToResult("Failed to control bluetooth"))
                        .OnSuccess(GetBluetoothControlInfo)
                        .ToResult("Failed to get response")
                        .ConfigureAwait(false);
            }
            finally {
                // Released on every exit path, matching the single WaitAsync above.
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> GetPairedDevicesAsync(CancellationToken cancellationToken) {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                // A paired-device query carries no argument, so null is passed.
                var bluetoothControlCommand = BluetoothControlCommands.BluetoothControlCommand.Create(
                    BluetoothControlCommands.BtCtrl.GetPaired, null); 
                return await
                    Link.WriteAsync(bluetoothControlCommand, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, new byte[] {0xD}), Timeout, "Timeout", cancellationToken).ToResult("Failed to control bluetooth"))
                        .OnSuccess(GetBluetoothControlInfo)
                        .ToResult("Failed to get response")
                        .ConfigureAwait(false);
            }
            finally {
                // Released on every exit path, matching the single WaitAsync above.
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> StartPairingByAddressAsync(string address, CancellationToken cancellationToken) {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                // The address string goes into the command unchanged.
                var bluetoothControlCommand = BluetoothControlCommands.BluetoothControlCommand.Create(
                    BluetoothControlCommands.BtPair.StartPairingByAddress, address);
                return await
                    Link.WriteAsync(bluetoothControlCommand, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, new byte[] {0xD}), Timeout, "Timeout", cancellationToken).ToResult("Failed to control bluetooth"))
                        .OnSuccess(GetBluetoothControlInfo)
                        .ToResult("Failed to get response")
                        .ConfigureAwait(false);
            }
            finally {
                // Released on every exit path, matching the single WaitAsync above.
                _semaphore.Release();
            }
        }
        #endregion
    }
}

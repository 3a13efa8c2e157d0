/*
 * Sends Bluetooth control and scan commands over Link and turns each reply into a
 * BluetoothControlInfo result. All four methods share one pattern: take _semaphore, write the
 * command, read one response within Timeout, then map that response with GetBluetoothControlInfo.
 * The shared semaphore lets only one command-and-read exchange run at a time, so one caller's
 * reply cannot be read by another.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using Jalterex.WPF.Base.Models;
using log4net;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.DataStructs;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Links.Base;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// Requests the list of discovered devices with BtCtrl.GetDiscovered; the other methods
        /// here send BtScan commands through the same pipeline.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ControlBluetoothScanForDiscovered(CancellationToken cancellationToken)
        {
            // The wait is not given cancellationToken, so a cancelled caller still waits for the
            // semaphore; the token only reaches the write and the read.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var cmd = BluetoothControlCommand.Create(BtCtrl.GetDiscovered);
                // The read runs only after a successful write and is bounded by Timeout, failing
                // with "Timeout" if it runs out. An empty read becomes "Failed to control
                // bluetooth", and a response GetBluetoothControlInfo cannot map becomes "Failed to
                // get response".
                return await Link.WriteAsync(cmd, cancellationToken)
                    .OnSuccess(()=>ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token,(byte) 0x0D), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth")
                    )
                    .OnSuccess(res => res.SelectMaybe(GetBluetoothControlInfo))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so that a failed, timed-out or cancelled exchange does not
                // leave the semaphore held and block every later command.
                _semaphore.Release();
            }
        }
        
        /// <summary>
        /// Sends BtScan.GetScanState to query the current scan state, with the same locking,
        /// timeout and error messages as the discovered-device request.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ControlBluetoothGetScanState(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var cmd = BluetoothControlCommand.Create(BtScan.GetScanState);
                return await Link.WriteAsync(cmd, cancellationToken)
                    .OnSuccess(()=>ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, (byte)0x0D), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth")
                    )
                    .OnSuccess(res => res.SelectMaybe(GetBluetoothControlInfo))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        
        /// <summary>
        /// Sends BtScan.StartScan and returns the device's reply as a BluetoothControlInfo.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ControlBluetoothStartScan(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var cmd = BluetoothControlCommand.Create(BtScan.StartScan);
                return await Link.WriteAsync(cmd, cancellationToken)
                    .OnSuccess(()=>ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token,(byte) 0x0D), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth")
                    )
                    .OnSuccess(res => res.SelectMaybe(GetBluetoothControlInfo))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        
        /// <summary>
        /// Sends BtScan.StopScan; it fails the same ways as the other three commands.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ControlBluetoothStopScan(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var cmd = BluetoothControlCommand.Create(BtScan.StopScan);
                return await Link.WriteAsync(cmd, cancellationToken)
                    .OnSuccess(()=>ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token,(byte) 0x0D), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth")
                    )
                    .OnSuccess(res => res.SelectMaybe(GetBluetoothControlInfo))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}

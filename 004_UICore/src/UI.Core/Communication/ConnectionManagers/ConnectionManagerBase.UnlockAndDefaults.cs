/*
 * Runs three command exchanges with the device over the shared Link: reading its unlock code,
 * sending an unlock code, and resetting to defaults and then storing the configuration. Each
 * method holds _semaphore for the whole exchange, so only one of these conversations uses Link at
 * a time. Steps are chained with OnSuccess, so each later write or read runs only after the
 * previous step succeeded. Every read is wrapped in ExecuteWithTimeout using the shared Timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Protocols;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {

        /// <summary>
        /// Read the unlock code from the device
        /// </summary>
        /// <returns></returns>
        public async Task<Result<string>> GetUnlockCode(string target, CancellationToken cancellationToken)
        {
            // The wait takes no cancellation token, so a caller blocks here until the semaphore is
            // free; the finally block releases it on every exit path, including the early returns.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Device logging is switched off before the keyword request, and the reply to that
                // command is read with a null terminator argument, unlike the later reads.
                var logDisable = await Link.OpenConnection(target, cancellationToken)
                                        .OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
                                        .OnSuccess(() =>
                                            ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, null),
                                                                                      Timeout, "Log disable timeout", cancellationToken)
                                                .ToResult("Not connected", Log))
                                        .ConfigureAwait(false);

                // Any failure while opening, writing or reading is reported as this single
                // message, and the underlying error text is dropped.
                if (logDisable.IsFailure)
                {
                    return Result.Fail<string>("Failed to disable log");
                }

                var unlockCommand = GetKeywordUnlockCommand.Default;
                // The reply is read up to byte 13, a carriage return.
                var keyword = await Link.WriteAsync(unlockCommand, cancellationToken)
                                        .OnSuccess(() =>
                                            ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { 13 }),
                                                                                      Timeout, "Timeout", cancellationToken)
                                                .ToResult("Failed to get unlock code"))
                                        .ConfigureAwait(false);

                // Logging is re-enabled and the connection closed before the keyword result is
                // checked, so this runs whether or not the unlock code was read.
                var enableResult = await Link.WriteAsync(EnableLogCommand.Default, cancellationToken)
                                             .OnSuccess(() => Link.CloseConnection())
                                             .ConfigureAwait(false);

                if (keyword.IsFailure)
                {
                    return Result.Fail<string>(keyword.Error);
                }

                // A reply that does not start with the tag is rejected; for example
                // "<UNLCKCODE>:ABC" passes here and returns "ABC" after the tag and colon are
                // removed.
                if (!keyword.Value.ResponseText.StartsWith("<UNLCKCODE>"))
                {
                    return Result.Fail<string>("Invalid response");
                }

                return Result.Ok(keyword.Value.ResponseText.Replace("<UNLCKCODE>:", string.Empty));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Send the unlock keyword to the device
        /// </summary>
        /// <returns></returns>
        public async Task<Result<KeywordInfo>> EnterUnlockCode(string code, CancellationToken cancellationToken)
        {
            // Unlike GetUnlockCode, this method neither opens nor closes the connection and does
            // not toggle logging.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var unlockCommand = new UnlockCommand(code);

                // The code is written, the reply is read up to a carriage return, and
                // GetKeywordInfo turns that response into the returned KeywordInfo.
                var result = await Link.WriteAsync(unlockCommand, cancellationToken)
                                       .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] {13}),
                                                                                                  Timeout, "Timeout", cancellationToken)
                                                            .ToResult("Failed enter keyword"))
                                       .OnSuccess(GetKeywordInfo)
                                       .ToResult("Failed to get response")
                                       .ConfigureAwait(false);

                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        ///  reset to default, save, get device info
        /// </summary>
        /// <returns></returns>
        private async Task<Result> ResetToDefaults(CancellationToken cancellationToken)
        {
            // Holds the same semaphore as the public methods, so it cannot overlap with them.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var resetToDefaultsCommand = ResetToDefaultCommand.Default;
                var storeConfigurationCommand = new StoreConfigurationCommand();
                // The reset reply must start with "<ok>" before the store command is sent, and the
                // store reply must parse through GetStoreConfigurationValue to 0; any other value
                // fails with "Save command failed".
                var saveCommandResult = await Link.WriteAsync(resetToDefaultsCommand, cancellationToken)
                                                  .OnSuccess(() =>
                                                              ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] {13}),
                                                                                                        Timeout, "Timeout", cancellationToken)
                                                                  .ToResult("Failed reset to default")
                                                  )
                                                  .Ensure(r => r.ResponseText.StartsWith("<ok>"), "Reset failed")
                                                  .OnSuccess(response => Link.WriteAsync(storeConfigurationCommand, cancellationToken))
                                                  .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { 13 }),
                                                                                                             Timeout, "Timeout", cancellationToken).ToResult("Failed get responce"))
                                                  .OnSuccess(GetStoreConfigurationValue)
                                                  .Ensure(r => r == 0, "Save command failed")
                                                  .ConfigureAwait(false);

                // Only success or failure is returned; the parsed store value is checked and then
                // discarded.
                return saveCommandResult;
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FMB.Configurator.ConfiguratorWizard;
using FMB.Configurator.ConnectedDeviceStatus;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.DiscoveringServices;
using UI.Core.EventMessenger;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// With parallelization disabled, xUnit runs this collection with no other collection alongside
    /// it, so no other test can change the radio's device list or CurrentDevice during the run.
    /// </summary>
    [CollectionDefinition(nameof(ConnectJobTests), DisableParallelization = true)]
    public class ConnectJobCollection
    {
    }

    /// <summary>
    /// The start page as the program joins it: the Bluetooth discovering service announces what the radio knows, the wizard
    /// probes and lists it, connects through the program's CommandExecutor and CurrentDevice (asking for the keyword that guards
    /// the device's configuration), the status bar disconnects.
    /// Alone in its collection: it owns the radio's device list while it runs.
    /// </summary>
    [Collection(nameof(ConnectJobTests))]
    public class ConnectJobTests
    {
        [Fact]
        public async Task DiscoveredDeviceIsListedConnectedAndDisconnected()
        {
            // Kept so the finally block can put back whatever list was set before the test.
            string known = Environment.GetEnvironmentVariable("FMB_BLUETOOTH_DEVICES");
            var failures = new List<string>();
            // Prompts take these in order: "fleet02" does not match the keyword "fleet01" set on
            // the device below, so the first keyword attempt fails with "Wrong keyword" and the
            // retry succeeds.
            var keywords = new Queue<string>(new[] { "fleet02", "fleet01" });
            int scans = 0;
            using (var device = new StandInDevice())
            using (var unsupported = new StandInDevice())
            {
                unsupported.Device.FirmwareVersion = "09.99.99";
                device.Device.Keyword = "fleet01";
                // Disposed before its address is published, so a probe of this address gets no
                // reply, and the device must be missing from the list.
                var silent = new StandInDevice();
                silent.Dispose();
                // Entries have the form address=port and are separated by semicolons; all three
                // are set before the discovering service is found, so they are in place when a
                // scan starts.
                Environment.SetEnvironmentVariable("FMB_BLUETOOTH_DEVICES", $"{device.Address}={device.Device.Port};{unsupported.Address}={unsupported.Device.Port};{silent.Address}={silent.Device.Port}");
                try
                {
                    // Subscriptions and sends happen on the messenger's thread; the wizard is
                    // created there as well and is returned to the test thread.
                    ConfiguratorWizardViewModel wizard = MessengerThread.Run(() =>
                    {
                        Messenger.Instance.Subscribe<MessageNotificationEventArgs>(GetType(), n => failures.Add(n.Message));
                        Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(GetType(), n => n.PositiveCallback(keywords.Dequeue()));
                        var started = new ConfiguratorWizardViewModel();
                        ResourceLocator.Find<BluetoothDiscoveringService>(nameof(BluetoothDiscoveringService));
                        // Counts only Bluetooth events that report the Running state; it is
                        // subscribed after the service is found and before the Run requests.
                        Messenger.Instance.Subscribe<DiscoveringEventArgs>(GetType(), d => scans += d.ConnectionType == ConnectionType.BLUETOOTH && d.DiscoveringState == DiscoveringState.Running ? 1 : 0);
                        Messenger.Instance.Send(new DiscoveringServiceStateEventArgs(DiscoveringServiceState.Run));
                        // A second Run while the scan is already running must not start another
                        // scan, so the count below stays at 1.
                        Messenger.Instance.Send(new DiscoveringServiceStateEventArgs(DiscoveringServiceState.Run));
                        return started;
                    });
                    Assert.Equal(1, scans);

                    // Only the working and the unsupported devices can answer a probe, so two
                    // entries mean the listing is complete.
                    await Until(() => wizard.Devices.Count == 2);
                    MessengerThread.Run(() => Messenger.Instance.Send(new DiscoveringServiceStateEventArgs(DiscoveringServiceState.Stop)));
                    Assert.DoesNotContain(wizard.Devices, d => d.Port == silent.Address);
                    Assert.False(wizard.Devices.Single(d => d.Port == unsupported.Address).Supported);
                    var listed = wizard.Devices.Single(d => d.Port == device.Address);
                    // The two shipped specs, listed in this order, as "hardware software specId".
                    Assert.Equal(new[] { "FMB120 03.28.01 1", "FMB920 03.27.07 1" }, wizard.Configurations.Select(x => $"{x.HardwareVersion} {x.SoftwareVersion} {x.SpecId}"));
                    // The working device reports FMB920, so it is linked to the FMB920
                    // configuration's identity.
                    Assert.Equal(wizard.Configurations.Single(x => x.HardwareVersion == "FMB920").Identity, listed.ConfigurationIdentity);
                    Assert.Equal((device.Device.Imei, device.Device.FirmwareVersion, "FMB920"), (listed.Imei, listed.FirmwareVersion, listed.FmType));

                    wizard.SelectedDevice = wizard.Devices.Single(d => d.Port == unsupported.Address);
                    await wizard.ConnectAsyncCommand.ExecuteAsync(null);
                    // Connecting to the unsupported device adds exactly one failure notification.
                    await Until(() => failures.Count == 1);

                    wizard.SelectedDevice = listed;
                    await wizard.ConnectAsyncCommand.ExecuteAsync(null);
                    await Until(() => failures.Count == 2);
                    var current = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
                    Assert.Equal("Wrong keyword", failures[1]);
                    // After the wrong keyword nothing is connected and the device is not in online
                    // mode.
                    Assert.False(current.Connected || current.ConfigurationType == ConfigurationType.Online);

                    await wizard.ConnectAsyncCommand.ExecuteAsync(null);
                    Assert.Equal(ConfigurationType.Online, current.ConfigurationType);
                    Assert.True(current.Connected);
                    Assert.Equal("fleet01", current.Keyword);
                    Assert.Equal((StatusProtocolFeatures)device.Device.StatusFeatures, current.StatusProtocolFeatures);
                    Assert.Equal(device.Device.Imei, current.Imei);
                    Assert.Equal(device.Device.HwVersion, current.HwVersion);
                    var executor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
                    var read = await executor.OnReadConfigurationAsyncCommand(CancellationToken.None);
                    Assert.True(read.IsSuccess && read.Value.Count == device.Device.Parameters.Count, read.Error);

                    // The status bar's disconnect resets CurrentDevice, and after it the executor
                    // can no longer reach the device.
                    await new ConnectedDeviceStatusViewModel().DisconnectAsyncCommand.ExecuteAsync(null);
                    Assert.Equal(ConfigurationType.NotSet, current.ConfigurationType);
                    Assert.False(current.Connected);
                    Assert.True((await executor.OnGetDeviceInfo(CancellationToken.None)).IsFailure);

                    // A configuration for other hardware, so the checks below show that the
                    // offline mode takes its hardware and version from the configuration, not from
                    // the device that was connected before.
                    wizard.SelectedConfiguration = wizard.Configurations.First(c => c.HardwareVersion != device.Device.HwVersion);
                    wizard.OpenOfflineCommand.Execute(null);
                    Assert.Equal(ConfigurationType.Offline, current.ConfigurationType);
                    Assert.Equal(wizard.SelectedConfiguration.HardwareVersion, current.HwVersion);
                    Assert.Equal(wizard.SelectedConfiguration.SoftwareVersion, current.ConfigurationVersion);
                    // Sets the type back to NotSet so that later tests start from that state.
                    current.SetConfigurationTypeNotSet();
                }
                finally
                {
                    MessengerThread.Run(() => { Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(GetType()); Messenger.Instance.UnSubscribe<DiscoveringEventArgs>(GetType()); });
                    Environment.SetEnvironmentVariable("FMB_BLUETOOTH_DEVICES", known);
                }
            }
        }

        /// <summary>
        /// Polls every 50 ms; the assertion inside the loop throws "Timed out" once 20 seconds have
        /// passed, so a condition that never holds fails the test instead of hanging it.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "Timed out");
                await Task.Delay(50);
            }
        }
    }
}

using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core;
using Xunit;

namespace FMB.Configurator.Tests
{
    // An executor of its own (not the shared ResourceLocator one): other test classes run in parallel.
    public class CommandExecutorTests
    {
        [Fact]
        public async Task ConnectsOverBluetoothGetsTheDevicesInfoAndDisconnects()
        {
            using (var device = new StandInDevice())
            {
                var executor = new CommandExecutor();
                ICommunication communication = executor;

                var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, CancellationToken.None);
                Assert.True(connected.IsSuccess, connected.Error);
                var info = await communication.OnGetDeviceInfo(CancellationToken.None);
                Assert.True(info.IsSuccess, info.Error);
                Assert.Equal(device.Device.Imei, info.Value.Imei);

                var disconnected = await communication.OnDisconnectAsyncCommand(CancellationToken.None);
                Assert.True(disconnected.IsSuccess, disconnected.Error);
                Assert.True((await communication.OnGetDeviceInfo(CancellationToken.None)).IsFailure);
            }
        }
    }
}

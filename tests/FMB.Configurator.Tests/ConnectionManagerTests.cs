using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication.ConnectionManagers;
using Xunit;

namespace FMB.Configurator.Tests
{
    public class ConnectionManagerTests
    {
        [Fact]
        public async Task DeviceInfoFromPortIsTheDevicesIdentity()
        {
            using (var device = new StandInDevice())
            {
                var result = await new BlueToothManager().GetDeviceInfoFromPort(device.Address, CancellationToken.None);

                Assert.True(result.IsSuccess, result.Error);
                Assert.Equal(device.Device.Imei, result.Value.Imei);
                Assert.Equal(device.Device.FirmwareVersion, result.Value.FirmwareVersion);
                Assert.Equal(device.Device.HwVersion, result.Value.HwVersion);
                Assert.Equal(device.Device.SpecId, result.Value.SpecId);
            }
        }

        [Fact]
        public async Task SilentDeviceFailsWithinTheTimeout()
        {
            using (var device = new StandInDevice())
            {
                device.Device.Silent = true;
                var manager = new BlueToothManager();
                var watch = Stopwatch.StartNew();

                var result = await manager.GetDeviceInfoFromPort(device.Address, CancellationToken.None);

                Assert.True(result.IsFailure);
                Assert.Equal("Not connected", result.Error);
                Assert.InRange(watch.ElapsedMilliseconds, manager.Timeout - 1000, manager.Timeout + 5000);
            }
        }
    }
}

using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.ConnectionManagers;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;
using Xunit;

namespace FMB.Configurator.Tests
{
    public class ConnectionManagerTests
    {
        [Fact]
        public async Task OverlappingRequestsEachGetTheirOwnReply()
        {
            using (var device = new StandInDevice())
            using (var timeout = new CancellationTokenSource(5000))
            {
                var manager = new BlueToothManager();
                Assert.True((await manager.Connect(device.Address, CancellationToken.None)).IsSuccess);
                var first = new RequestAdvancedCommand(CommandId.RequestIoInfo);
                var second = new RequestAdvancedCommand(CommandId.GetStatusData);

                // Both requests are written before either reply is read, and the second one is
                // read first, so each ReadAsync has to pick its reply by protocol and request id
                // rather than by arrival order.
                await manager.Link.WriteAsync(first);
                await manager.Link.WriteAsync(second);
                var secondReply = await manager.Link.ReadAsync(second.ProtocolId, second.RequestId, timeout.Token);
                var firstReply = await manager.Link.ReadAsync(first.ProtocolId, first.RequestId, timeout.Token);

                Assert.True(secondReply.HasValue && firstReply.HasValue);
                // Bytes 4 to 7 of a reply carry the request id it answers.
                Assert.Equal(second.RequestId, secondReply.Value.Bytes.Skip(4).Take(4));
                Assert.Equal(first.RequestId, firstReply.Value.Bytes.Skip(4).Take(4));
            }
        }

        [Fact]
        public async Task DeviceInfoIsReadWhateverTheFormOfTheFirmwareVersion()
        {
            using (var device = new StandInDevice())
            {
                // A version with a trailing letter, which must still come back as written.
                device.Device.FirmwareVersion = "03.27.07b";
                var result = await new BlueToothManager().GetDeviceInfoFromPort(device.Address, CancellationToken.None);

                Assert.True(result.IsSuccess, result.Error);
                Assert.Equal("03.27.07b", result.Value.FirmwareVersion);
            }
        }

        [Fact]
        public async Task LegacyFileRequestsAreWrittenBeforeTheirRepliesAreRead()
        {
            using (var device = new StandInDevice())
            {
                var manager = new BlueToothManager();
                Assert.True((await manager.Connect(device.Address, CancellationToken.None)).IsSuccess);

                await manager.GetDumpFilesStructureLegacy(CancellationToken.None);
                await manager.ListExistingCertificateFilesLegacy(CancellationToken.None);
                await manager.NotifyDeviceWithUploadingLegacy("device.pem.crt", CancellationToken.None);

                Assert.Equal(new[] { "005C", "005E", "0028" }, device.Device.ReceivedCommands.Where(c => c.StartsWith("FMBX:")).Select(c => c.Substring(5, 4)));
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
                // Timeout is compared with milliseconds; with a Timeout of 5000, for example, the
                // failure must arrive between 4000 and 10000 ms.
                Assert.InRange(watch.ElapsedMilliseconds, manager.Timeout - 1000, manager.Timeout + 5000);
            }
        }
    }
}

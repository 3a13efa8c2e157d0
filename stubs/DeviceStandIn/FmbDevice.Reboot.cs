// Stand-in device (see FmbDevice.cs): text commands in advanced frames, and the reboot.
//
// TextCommand frame (CommandId 0x0062): payload = the ASCII text command ("cfg_reboot"). It runs as the same text command
// sent plainly would, and is answered by a TextCommandResponse frame (ResponseId 0x0063) whose payload is that text
// reply (empty when the text command has none).
//
// cfg_reboot: the reply goes out, then the device drops every link and stops listening for RebootDowntime; it comes back
// on the same port with its session closed, answering again, or Silent when SilentAfterReboot is set.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public sealed partial class FmbDevice
    {
        /// <summary>How long the device stays away after cfg_reboot.</summary>
        private static readonly TimeSpan RebootDowntime = TimeSpan.FromMilliseconds(300);

        /// <summary>When true the device comes back from a reboot silent (see <see cref="Silent"/>).</summary>
        public bool SilentAfterReboot { get; set; }

        /// <summary>Reboots done by cfg_reboot.</summary>
        public int RebootCount { get; private set; }

        private void AddRebootHandlers()
        {
            _textHandlers["cfg_reboot"] = args =>
            {
                Task.Run(RebootAsync);
                return "<CFG_REBOOT>\r";
            };
            _frameHandlers[0x0062] = TextFrame;
        }

        private byte[] TextFrame(AdvancedRequest request)
        {
            byte[] reply = HandleLine(Encoding.ASCII.GetString(request.Payload).TrimEnd('\r', '\n'));
            return BuildFrame(request.RequestId, 0x0063, reply);
        }

        private async Task RebootAsync()
        {
            await Task.Delay(50).ConfigureAwait(false); // the reply is written first
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                RebootCount++;
                Connected = false;
                try { _listener.Stop(); } catch (SocketException) { }
                foreach (var client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }

            await Task.Delay(RebootDowntime).ConfigureAwait(false);

            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                Silent = SilentAfterReboot;
                _listener = new TcpListener(IPAddress.Loopback, Port);
                _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _listener.Start();
            }
            Task.Factory.StartNew(AcceptLoop, TaskCreationOptions.LongRunning);
        }
    }
}

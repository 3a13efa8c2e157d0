using SerialPortWrapper.Interfaces;

namespace UI.Core.Communication.Commands.LegacyCommands
{
    /// <summary>
    /// A request of the legacy protocol: its bytes are sent as they are
    /// </summary>
    public sealed class Send : ICommand
    {
        /// <summary>
        /// No CR or other terminator is added here, unlike TextCommand, so the caller gives the
        /// full request.
        /// </summary>
        public Send(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}

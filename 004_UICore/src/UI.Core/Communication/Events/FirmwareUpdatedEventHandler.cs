/*
 * Delegate signature for handlers receiving FirmwareUpdatedEventArgs and the sender.
 */
using Jalterex.Functional;

namespace UI.Core.Communication.Events
{
    public delegate void FirmwareUpdatedEventHandler(object sender, FirmwareUpdatedEventArgs args);
}

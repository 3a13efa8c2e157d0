/*
 * Delegate signature for handlers receiving DeviceDetectedEventArgs and the sender.
 */
namespace UI.Core.Communication.Events
{
    public delegate void DeviceDetectedEventHandler(object sender, DeviceDetectedEventArgs e);
}

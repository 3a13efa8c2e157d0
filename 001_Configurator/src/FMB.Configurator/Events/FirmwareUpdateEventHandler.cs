/*
 * Declares the callback signature for firmware update events: sender plus FirmwareUpdateEventArgs.
 */
namespace FMB.Configurator.Events
{
    public delegate void FirmwareUpdateEventHandler(object sender, FirmwareUpdateEventArgs args);
}

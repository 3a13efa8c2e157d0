/*
 * Signature for handlers of transmission events, receiving TransmissionEventArgs.
 */
namespace Jalterex.Firmware.Events
{
    public delegate void TransmissionEventHandler(object sender, TransmissionEventArgs e);
}

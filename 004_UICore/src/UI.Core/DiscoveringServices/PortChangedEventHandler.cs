/*
 * Delegate signature for handlers receiving PortChangedEventArgs and the sender.
 */
namespace UI.Core.DiscoveringServices
{
    public delegate void PortChangedEventHandler(object sender, PortChangedEventArgs args);
}

/*
 * Handler signature taking a sender and a SelectedMenuEventArgs, in the standard event pattern.
 */
namespace FMB.Configurator.Events
{
    public delegate void SelectedMenuEventHandler(object sender, SelectedMenuEventArgs args);
}

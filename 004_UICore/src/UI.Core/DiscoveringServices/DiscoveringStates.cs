/*
 * Three two-state enums; Stop/Run has Stop = 0, whereas Running/Stopped has Running = 0.
 */
namespace UI.Core.DiscoveringServices
{
    public enum DiscoveringServiceState
    {
        Stop = 0,

        Run
    }

    public enum PortState
    {
        Arrived = 0,

        Removed
    }

    public enum DiscoveringState
    {
        Running = 0,

        Stopped
    }
}

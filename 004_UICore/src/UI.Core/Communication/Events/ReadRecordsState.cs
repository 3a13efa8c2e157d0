/*
 * Record-reading states with implicit values from Error = 0, plus the handler delegate for
 * ReadRecordsEventArgs.
 */
namespace UI.Core.Communication.Events
{
    public enum ReadRecordsState
    {
        Error,

        Initializing,

        Transmiting,

        TransmittionEnd,

        TotalRecordsCount,

        CorruptedRecordsCount,

        ValidRecordsCount
    }
    public delegate void ReadRecordsEventHandler(object sender, ReadRecordsEventArgs args);
}

using System.Security;
using Jalterex.Functional;

namespace UI.Core.Communication.Events
{
    public enum NotificationType
    {
        Hide = 0,

        Success,

        Failure,

        Info,

        YesNo,

        KeywordInput,

        Unlock,

        Disconnect,

        Coordinates,

        PinInput,

        LogCapture,

        DumpCapture,

        AccCapture,

        FilesUploading,

        FilesDownloading,

        FilesDeleting,

        // Asked by the notification page, with no sender in this source yet.
        RestartHardware,

        AskForFileDeletion,

        HasDataOnRAM
    }

    public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);
}

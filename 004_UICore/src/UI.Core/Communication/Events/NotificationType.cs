/*
 * Enumerates notification kinds and declares their handler delegate; members take consecutive
 * implicit values from Hide = 0, so their order fixes each number.
 */
using System.Security;
using Jalterex.Functional;

namespace UI.Core.Communication.Events
{
    public enum NotificationType
    {
        /// <summary>
        /// A zero or default NotificationType value therefore means Hide.
        /// </summary>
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

        // Asked for by the notification page; nothing in UI.Core sends them.
        RestartHardware,

        AskForFileDeletion,

        HasDataOnRAM
    }

    public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);
}

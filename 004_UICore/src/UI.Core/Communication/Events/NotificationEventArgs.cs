/*
 * Defines the event payloads that ask the UI layer to show or hide a notification. Each subclass
 * sets NotificationType in its constructor or factory methods. The type tells a handler which
 * other properties matter: a command, a message and header, or callbacks for a positive and a
 * negative answer. The command variant has only a private constructor, so its instances come
 * solely from its named factories.
 */
using System;
using Jalterex.WPF.Base;

namespace UI.Core.Communication.Events 
{
    /// <summary>
    /// Abstract base; NotificationType, Message and Header keep public setters, so they can still
    /// be changed after an instance is built.
    /// </summary>
    public abstract class NotificationEventArgs : EventArgs 
    {
        public NotificationType NotificationType { get; set; }
        public string Message { get; set; }
        public string Header { get; set; }
    }

    /// <summary>
    /// Carries only the Hide type; Message and Header stay null.
    /// </summary>
    public class HideNotificationEventArgs : NotificationEventArgs 
    {
        public HideNotificationEventArgs() 
        {
            NotificationType = NotificationType.Hide;
        }
    }

    /// <summary>
    /// Hands the receiver the AsyncCommand tied to a capture or file operation, with Message and
    /// Header left null.
    /// </summary>
    public class CommandExecutionNotificationEventArgs : NotificationEventArgs
    {
        public AsyncCommand Command { get; set; }

        /// <summary>
        /// Private, so every instance comes from one of the factories below and each command is
        /// paired with one of their fixed types.
        /// </summary>
        private CommandExecutionNotificationEventArgs(NotificationType notificationType, AsyncCommand command)
        {
            Command = command;
            NotificationType = notificationType;
        }

        public static CommandExecutionNotificationEventArgs LogCapture(AsyncCommand asyncCommand)
        {
            return new CommandExecutionNotificationEventArgs(NotificationType.LogCapture, asyncCommand);
        }

        public static CommandExecutionNotificationEventArgs DumpCapture(AsyncCommand asyncCommand)
        {
            return new CommandExecutionNotificationEventArgs(NotificationType.DumpCapture, asyncCommand);
        }

        public static CommandExecutionNotificationEventArgs AccCapture(AsyncCommand asyncCommand)
        {
            return new CommandExecutionNotificationEventArgs(NotificationType.AccCapture, asyncCommand);
        }

        public static CommandExecutionNotificationEventArgs FilesUploading(AsyncCommand asyncCommand)
        {
            return new CommandExecutionNotificationEventArgs(NotificationType.FilesUploading, asyncCommand);
        }

        public static CommandExecutionNotificationEventArgs FilesDownloading(AsyncCommand asyncCommand)
        {
            return new CommandExecutionNotificationEventArgs(NotificationType.FilesDownloading, asyncCommand);
        }

        public static CommandExecutionNotificationEventArgs FilesDeleting(AsyncCommand asyncCommand)
        {
            return new CommandExecutionNotificationEventArgs(NotificationType.FilesDeleting, asyncCommand);
        }
    }

    /// <summary>
    /// Message-only notifications; the public constructor accepts any type, while the factories
    /// cover Success, Failure, Info and Coordinates.
    /// </summary>
    public class MessageNotificationEventArgs : NotificationEventArgs 
    {
        public MessageNotificationEventArgs(NotificationType statusType, string message) 
        {
            NotificationType = statusType;
            Message = message;
        }

        public static MessageNotificationEventArgs Success(string successMessage) 
        {
            return new MessageNotificationEventArgs(NotificationType.Success, successMessage);
        }

        public static MessageNotificationEventArgs Failure(string failureMessage) 
        {
            return new MessageNotificationEventArgs(NotificationType.Failure, failureMessage);
        }

        public static MessageNotificationEventArgs Info(string infoMessage)
        {
            return new MessageNotificationEventArgs(NotificationType.Info, infoMessage);
        }

        /// <summary>
        /// Coordinates reuses the Message property to carry the coordinate text.
        /// </summary>
        public static MessageNotificationEventArgs Coordinates(string coordinates)
        {
            return new MessageNotificationEventArgs(NotificationType.Coordinates, coordinates);
        }
    }

    /// <summary>
    /// Notification that expects an answer: PositiveCallback receives a string and NegativeCallback
    /// takes no argument. Either may be null, as Failure shows by passing null for the negative
    /// one, so a handler has to check before invoking.
    /// </summary>
    public class CallbackNotificationEventArgs : NotificationEventArgs 
    {
        public Action<string> PositiveCallback { get; set; }
        public Action NegativeCallback { get; set; }

        public CallbackNotificationEventArgs(NotificationType statusType, string message, string header, 
            Action<string> positiveCallback, Action negativeCallback) 
        {
            NotificationType = statusType;
            Message = message;
            Header = header;
            PositiveCallback = positiveCallback;
            NegativeCallback = negativeCallback;
        }

        /// <summary>
        /// Only the positive callback is set; Header and NegativeCallback are null.
        /// </summary>
        public static CallbackNotificationEventArgs Failure(string failureMessage, Action<string> callback) 
        {
            return new CallbackNotificationEventArgs(NotificationType.Failure, failureMessage, null, callback, null);
        }

        /// <summary>
        /// YesNo is the only factory here that sets a Header; all the others pass null.
        /// </summary>
        public static CallbackNotificationEventArgs YesNo(string message, string header, Action<string> yesCallback, Action noCallback)
        {
            return new CallbackNotificationEventArgs(NotificationType.YesNo, message, header, yesCallback, noCallback);
        }

        /// <summary>
        /// Keyword, Pin, Unlock and Disconnect share one shape and differ only in NotificationType,
        /// so a handler tells them apart by type alone.
        /// </summary>
        public static CallbackNotificationEventArgs Keyword(string message, Action<string> okCallback, Action cancelCallback)
        {
            return new CallbackNotificationEventArgs(NotificationType.KeywordInput, message, null, okCallback, cancelCallback);
        }

        public static CallbackNotificationEventArgs Pin(string message, Action<string> okCallback, Action cancelCallback) 
        {
            return new CallbackNotificationEventArgs(NotificationType.PinInput, message, null, okCallback, cancelCallback);
        }

        public static CallbackNotificationEventArgs Unlock(string message, Action<string> okCallback, Action cancelCallback)
        {
            return new CallbackNotificationEventArgs(NotificationType.Unlock, message, null, okCallback, cancelCallback);
        }

        public static CallbackNotificationEventArgs Disconnect(string message, Action<string> okCallback, Action cancelCallback)
        {
            return new CallbackNotificationEventArgs(NotificationType.Disconnect, message, null, okCallback, cancelCallback);
        }
    }
}

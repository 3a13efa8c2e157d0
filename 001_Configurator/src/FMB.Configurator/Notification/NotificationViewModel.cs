/*
 * Drives the notification panel from application-wide messages. It subscribes to notification,
 * progress and file-deletion events on the Messenger singleton, writes what they carry into one
 * NotificationModel the view binds to, and maps the panel's buttons onto the stored callbacks or
 * cancellable command. A notification event always resets the model first, then sets Visible and
 * NotificationType, then fills the fields its type uses. Progress and remaining-time events only
 * overwrite counters or SuccessMessage, without resetting, so their values survive only if they
 * arrive after the notification that opened the panel. Each button handler runs a callback or a
 * cancel and then hides the panel.
 */
using System;
using System.Windows;
using DevExpress.Map;
using DevExpress.Xpf.Map;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Events;
using Jalterex.WPF.Base;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Extensions;


namespace FMB.Configurator.Notification
{
    public class NotificationViewModel: ViewModel
    {
        /// <summary>
        /// The only model instance the view model works on. It is created before the subscriptions
        /// in InitializeViewModel, so no handler can see it null.
        /// </summary>
        private NotificationModel _notificationModel;

        public NotificationModel NotificationModel
        {
            get { return _notificationModel; }
            set { SetProperty(ref _notificationModel, value); }
        }

        #region Commands

        public RelayCommand OkButtonCommand { get; set; }
        public RelayCommand KeywordOkCommand { get; set; }
        public RelayCommand KeywordCancelCommand { get; set; }
        public RelayCommand PinOkCommand { get; set; }
        public RelayCommand PinCancelCommand { get; set; }
        public RelayCommand YesCommand { get; set; }
        public RelayCommand NoCommand { get; set; }
        public RelayCommand UnlockPositiveCommand { get; set; }
        public RelayCommand UnlockNegativeCommand { get; set; }
        public RelayCommand CopyToClipBoardCommand { get; set; }
        /// <summary>
        /// This command has a private setter, unlike the other commands, so it can be assigned only
        /// inside this class.
        /// </summary>
        public RelayCommand CancelLogCaptureCommand { get; private set; }
        public RelayCommand CancelCertificatesUploadingCommand { get; set; }
        public RelayCommand CancelFilesDeletingCommand { get; set; }

        #endregion

        #region Constructors

        public NotificationViewModel()
        {
            InitializeViewModel();
        }

        #endregion

        #region Initializers

        /// <summary>
        /// The model has to exist before SubscribeToEvents runs, because every handler dereferences
        /// NotificationModel as soon as a message is delivered.
        /// </summary>
        private void InitializeViewModel()
        {
            NotificationModel = new NotificationModel();
            LinkCommandsToMethods();
            SubscribeToEvents();
        }

        private void LinkCommandsToMethods()
        {
            OkButtonCommand = new RelayCommand(OnOkButtonCommand);
            KeywordOkCommand = new RelayCommand(OnKeywordOkCommand);
            KeywordCancelCommand = new RelayCommand(OnKeywordCancelCommand);
            PinOkCommand = new RelayCommand(OnPinOkCommand);
            PinCancelCommand = new RelayCommand(OnPinCancelCommand);
            YesCommand = new RelayCommand(OnYesCommand);
            NoCommand = new RelayCommand(OnNoCommand);
            UnlockPositiveCommand = new RelayCommand(OnUnlockPositiveCommand);
            UnlockNegativeCommand = new RelayCommand(OnUnlockNegativeCommand);
            CopyToClipBoardCommand = new RelayCommand(OnCopyToClipBoardCommand);
            CancelLogCaptureCommand = new RelayCommand(OnCancelLogCaptureCommand);
            CancelCertificatesUploadingCommand = new RelayCommand(OnCancelCertificatesUploadingCommand);
            CancelFilesDeletingCommand = new RelayCommand(OnCancelFilesDeletingCommand);
        }

        private void SubscribeToEvents()
        {
            // All four notification message types go to OnNotification, which takes their common
            // base type and tells them apart with type checks.
            Messenger.Instance.Subscribe<MessageNotificationEventArgs>(GetType(), OnNotification);
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(GetType(), OnNotification);
            Messenger.Instance.Subscribe<CommandExecutionNotificationEventArgs>(GetType(), OnNotification);
            Messenger.Instance.Subscribe<HideNotificationEventArgs>(GetType(), OnNotification);

            // Remaining-time updates for log and accelerometer capture. The handler words its text
            // from the NotificationType that is already stored.
            Messenger.Instance.Subscribe<CaptureLogEventArgs>(GetType(), OnCaptureLogOrAccEvent);

            Messenger.Instance.Subscribe<CaptureChunkEventArgs>(GetType(), OnDumpCaptureChunk);
            Messenger.Instance.Subscribe<DownloadFileEventArgs>(GetType(), OnDumpCaptureFile);

            Messenger.Instance.Subscribe<CertificatesUploadingChunkEventArgs>(GetType(), OnCertificatesUploadingCaptureChunk);
            Messenger.Instance.Subscribe<CertificatesUploadingFileEventArgs>(GetType(), OnCertificatesUploadingCaptureFile);

            Messenger.Instance.Subscribe<DeleteFileEventArgs>(GetType(), OnDeleteFile);
        }

        /// <summary>
        /// Reset runs for every notification, including a hide request, so hiding also discards the
        /// previous messages, callbacks, command and counters. For HideNotificationEventArgs,
        /// Visible is set to true and then back to false, and NotificationType is set to whatever
        /// the hide message carries.
        /// </summary>
        private void OnNotification(NotificationEventArgs args)
        {
            NotificationModel.Reset();
            NotificationModel.Visible = true;
            NotificationModel.NotificationType = args.NotificationType;

            if (args is MessageNotificationEventArgs)
            {
                ShowMessage(args as MessageNotificationEventArgs);
            }
            else if (args is CallbackNotificationEventArgs)
            {
                ShowMessage(args as CallbackNotificationEventArgs);
            }
            else if (args is CommandExecutionNotificationEventArgs)
            {
                ShowMessage(args as CommandExecutionNotificationEventArgs);
            }
            else if (args is HideNotificationEventArgs)
            {
                NotificationModel.Visible = false;
            }
        }

        /// <summary>
        /// Only the listed long-running types store the command. For any other type, Command stays
        /// null after Reset, and the cancel buttons do nothing.
        /// </summary>
        private void ShowMessage(CommandExecutionNotificationEventArgs args)
        {

            switch (args.NotificationType)
            {
                case NotificationType.LogCapture:
                case NotificationType.FilesDeleting:
                case NotificationType.DumpCapture:
                case NotificationType.AccCapture:
                case NotificationType.FilesUploading:
                case NotificationType.FilesDownloading:
                    NotificationModel.Command = args.Command;
                    break;
            }

        }

        /// <summary>
        /// Failure keeps its callbacks so the OK button can call PositiveCallback(null). A type not
        /// listed here gets no text or callbacks beyond the reset state.
        /// </summary>
        private void ShowMessage(CallbackNotificationEventArgs args)
        {
            switch (args.NotificationType)
            {
                case NotificationType.Failure:
                    NotificationModel.ErrorMessage = args.Message;
                    NotificationModel.PositiveCallback = args.PositiveCallback;
                    NotificationModel.NegativeCallback = args.NegativeCallback;
                    break;
                case NotificationType.YesNo:
                    NotificationModel.Header = args.Header;
                    NotificationModel.YesNoMessage = args.Message;
                    NotificationModel.PositiveCallback = args.PositiveCallback;
                    NotificationModel.NegativeCallback = args.NegativeCallback;
                    break;
                case NotificationType.KeywordInput:
                case NotificationType.RestartHardware:
                case NotificationType.AskForFileDeletion:
                case NotificationType.HasDataOnRAM:
                case NotificationType.PinInput:
                    NotificationModel.Header = args.Header;
                    NotificationModel.CustomMessage = args.Message;
                    NotificationModel.PositiveCallback = args.PositiveCallback;
                    NotificationModel.NegativeCallback = args.NegativeCallback;
                    break;
            }
        }

        /// <summary>
        /// A Failure that arrives here has no callbacks, so OK only hides the panel. Success, Info
        /// and Failure each use their own text property.
        /// </summary>
        private void ShowMessage(MessageNotificationEventArgs args)
        {
            switch (args.NotificationType)
            {
                case NotificationType.Success:
                    NotificationModel.SuccessMessage = args.Message;
                    break;
                case NotificationType.Info:
                    NotificationModel.InfoMessage = args.Message;
                    break;
                case NotificationType.Failure:
                    NotificationModel.ErrorMessage = args.Message;
                    break;
                case NotificationType.Coordinates:
                    var item = new MapPushpin();
                    // The message text is parsed as a GeoPoint. Because Reset cleared MapItems
                    // just before, this pushpin is the only item, and the clipboard command reads
                    // item 0.
                    var point = GeoPoint.Parse(args.Message);
                    item.Location = point;
                    // The marker template is looked up by resource key for each pushpin added.
                    item.MarkerTemplate = ResourceLocator.Find<DataTemplate>("DrivePushpinMarker");
                    NotificationModel.MapItems.Add(item);
                    break;
            }
        }
        #endregion

        #region EventHandlers

        private void OnDumpCaptureChunk(CaptureChunkEventArgs args)
        {
            args.IfNotNull(x =>
            {
                NotificationModel.DumpCaptureChunkCurrent = x.CurrentChunk;
                NotificationModel.DumpCaptureChunkTotal = x.TotalChunks;
                // Multiplying by 100.00 makes the division floating-point, so 3 of 8 gives 37.5
                // and the cast gives 37. Integer division would give 0 for every chunk before the
                // last. A TotalChunks of 0 yields infinity or NaN, and C# leaves the result of
                // casting those to int unspecified.
                NotificationModel.DumpCaptureChunkPercentage = (int)((x.CurrentChunk * 100.00) / x.TotalChunks);
            });
        }

        private void OnDumpCaptureFile(DownloadFileEventArgs args)
        {
            args.IfNotNull(x =>
            {
                NotificationModel.DumpCaptureFileCurrent = x.CurrentFile;
                NotificationModel.DumpCaptureFileTotal = x.TotalFiles;
                // Same calculation for whole files. For example, file 1 of 3 gives 33.33, which is
                // stored as 33.
                NotificationModel.DumpCaptureFilePercentage = (int)((x.CurrentFile * 100.00) / x.TotalFiles);
            });
        }


        /// <summary>
        /// This handler has no null check on args. TimeLeft in seconds is shown as hours, minutes
        /// and seconds: 3725 becomes 01:02:05. The hh specifier shows only the hours within a day,
        /// so 90000 seconds (25 hours) displays as 01:00:00.
        /// </summary>
        private void OnCaptureLogOrAccEvent(CaptureLogEventArgs args)
        {
            string captureVariable = GenerateCapturingText();
            TimeSpan timeSpan = TimeSpan.FromSeconds(args.TimeLeft);
            string formattedTime = timeSpan.ToString(@"hh\:mm\:ss");
            NotificationModel.SuccessMessage = string.Format("Time until {0} is finished: {1}", captureVariable, formattedTime);
        }

        /// <summary>
        /// Any NotificationType other than LogCapture or AccCapture returns an empty string, which
        /// produces "Time until  is finished: ...".
        /// </summary>
        private string GenerateCapturingText()
        {
            string captureText = string.Empty;
            
            switch (NotificationModel.NotificationType)
            {
                case NotificationType.LogCapture:
                    captureText = "log capturing";
                    break;
                case NotificationType.AccCapture:
                    captureText = "accelerometer data reading";
                    break;
            }

            return captureText;
        }

        private void OnCertificatesUploadingCaptureChunk(CertificatesUploadingChunkEventArgs args)
        {
            args.IfNotNull(x =>
            {
                NotificationModel.CertificateUploadingCurrentChunk = x.CurrentChunk;
                NotificationModel.CertificateUploadingTotalChunks = x.TotalChunks;
                // Same truncating percentage as the dump chunks, with the same behaviour when the
                // total is 0.
                NotificationModel.CertificateUploadingCurrentChunkPercentage = (int) ((x.CurrentChunk*100.00)/x.TotalChunks);
            });
        }

        private void OnCertificatesUploadingCaptureFile(CertificatesUploadingFileEventArgs args)
        {
            args.IfNotNull(x =>
            {
                NotificationModel.CertificateUploadingCurrentFile = x.CurrentFile;
                NotificationModel.CertificateUploadingTotalFiles = x.TotalFiles;
                NotificationModel.CertificateUploadingCurrentFilePercentage = (int)((x.CurrentFile*100.00)/x.TotalFiles);
            });
            
        }

        private void OnDeleteFile(DeleteFileEventArgs args)
        {
            args.IfNotNull(x =>
            {
                // This lambda reads args directly rather than the lambda parameter x.
                NotificationModel.CurrentlyDeletingFilePath = args.CurrentFilePath;
            });
        }

        /// <summary>
        /// Only Reset runs here, so Visible and the other fields that Reset leaves alone keep their
        /// values.
        /// </summary>
        public override void OnChangedInit()
        {
            NotificationModel.Reset();
        }
        
        /// <summary>
        /// The three cancel handlers are identical. They cancel whatever command the current
        /// notification stored and hide the panel. If no command is stored, the panel stays
        /// visible.
        /// </summary>
        private void OnCancelLogCaptureCommand()
        {
            if (NotificationModel.Command != null)
            {
                NotificationModel.Command.CancelCommand.Execute(null);
                NotificationModel.Visible = false;
            }
        }

        private void OnCancelCertificatesUploadingCommand()
        {
            if (NotificationModel.Command != null)
            {
                NotificationModel.Command.CancelCommand.Execute(null);
                NotificationModel.Visible = false;
            }
        }

        private void OnCancelFilesDeletingCommand()
        {
            if (NotificationModel.Command != null)
            {
                NotificationModel.Command.CancelCommand.Execute(null);
                NotificationModel.Visible = false;
            }
        }

        private void OnUnlockNegativeCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback();
                NotificationModel.Visible = false;
            }
        }

        /// <summary>
        /// Passes Keyword, not UnlockCode, to the positive callback.
        /// </summary>
        private void OnUnlockPositiveCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                NotificationModel.PositiveCallback(NotificationModel.Keyword);
                NotificationModel.Visible = false;
            }
        }

        private void OnNoCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback();
                NotificationModel.Visible = false;
            }
        }

        /// <summary>
        /// A Yes answer carries no text, so the callback receives an empty string rather than null.
        /// </summary>
        private void OnYesCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                NotificationModel.PositiveCallback(string.Empty);
                NotificationModel.Visible = false;
            }
        }

        private void OnKeywordCancelCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback();
                NotificationModel.Visible = false;
            }
        }

        /// <summary>
        /// The panel hides only when a callback is set. Without one, pressing OK on a PIN prompt
        /// leaves the panel on screen.
        /// </summary>
        private void OnPinOkCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                NotificationModel.PositiveCallback(NotificationModel.Pin);
                NotificationModel.Visible = false;
            }
        }

        private void OnPinCancelCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback();
                NotificationModel.Visible = false;
            }
        }

        private void OnKeywordOkCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                NotificationModel.PositiveCallback(NotificationModel.Keyword);
                NotificationModel.Visible = false;
            }
        }

        /// <summary>
        /// Copies the text form of the first pushpin's location. With no pushpin, the clipboard is
        /// left unchanged.
        /// </summary>
        private void OnCopyToClipBoardCommand()
        {
            if (NotificationModel.MapItems.Count > 0)
            {
                var item = NotificationModel.MapItems[0].Location.ToString();
                Clipboard.SetDataObject(item);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one hides the panel even when no callback is set, and it
        /// hides before calling the callback. If the callback leads to OnNotification on the same
        /// thread before returning, that new notification stays shown. In the Yes, No, keyword and
        /// PIN handlers, the Visible = false that follows the callback would hide it again.
        /// </summary>
        private void OnOkButtonCommand()
        {
            NotificationModel.Visible = false;
            if (NotificationModel.PositiveCallback != null )
            {
                NotificationModel.PositiveCallback(null);
            }
        }
    }
    #endregion
}

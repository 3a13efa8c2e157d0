/*
 * Holds the state of the single notification panel: which kind of notification is shown, its
 * texts, the callbacks and cancellable command its buttons act on, the pushpins for a coordinates
 * map, and counters for dump capture and certificate upload progress. Every setter goes through
 * SetProperty of the Model base, so the view model changes the panel only by assigning these
 * properties. The usual cycle is Reset, then Visible and NotificationType, then the fields that
 * type uses. Progress counters are updated afterwards as events arrive. Reset clears most of this
 * state, but not all of it.
 */
using System;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Map;
using Jalterex.WPF.Base;
using UI.Core.Communication.Events;

namespace FMB.Configurator.Notification
{
    public class NotificationModel: Model
    {
        private bool _visible;
        /// <summary>
        /// Decides which texts and commands the view model fills in. GenerateCapturingText in the
        /// view model also reads it later to word the remaining-time text, so it must still hold
        /// the capture type when those events arrive.
        /// </summary>
        private NotificationType _notificationType;
        private string _successMessage;
        private string _errorMessage;
        private string _infoMessage;
        /// <summary>
        /// Shown for keyword, PIN, restart, file-deletion and RAM-data prompts. YesNo prompts use
        /// YesNoMessage instead, and Failure uses ErrorMessage.
        /// </summary>
        private string _customMessage;
        private string _yesNoMessage;

        private string _keyword;
        /// <summary>
        /// Filled from the view and passed to PositiveCallback by the PIN OK command. Reset never
        /// clears it, so a second PIN prompt starts with the last entry.
        /// </summary>
        private string _pin;
        private string _unlockCode;
        private string _header;
        /// <summary>
        /// The argument depends on the button. Keyword OK and unlock positive pass Keyword, PIN OK
        /// passes Pin, Yes passes an empty string, and the OK button passes null.
        /// </summary>
        private Action<string> _positiveCallback;
        /// <summary>
        /// Called with no argument by No, keyword cancel, PIN cancel and unlock negative, and only
        /// when it is set.
        /// </summary>
        private Action _negativeCallback;
        /// <summary>
        /// Created once in the constructor and afterwards only cleared, so anything bound to this
        /// instance keeps working. Reset calls Clear on it and would throw if MapItems were ever
        /// assigned null.
        /// </summary>
        private ObservableCollection<MapPushpin> _mapItems;
        /// <summary>
        /// Set only for long-running notification types such as log, dump or accelerometer capture,
        /// file uploading, downloading and deleting. The cancel commands call its CancelCommand and
        /// do nothing while it is null.
        /// </summary>
        private AsyncCommand _command;

        private int _dumpCaptureFileCurrent;
        private int _dumpCaptureFileTotal;
        /// <summary>
        /// Whole-number percentage written by the view model from the two fields above. For
        /// example, file 3 of 4 gives 300.0 / 4 = 75.
        /// </summary>
        private int _dumpCaptureFilePercentage;
        
        private int _dumpCaptureChunkCurrent;
        private int _dumpCaptureChunkTotal;
        /// <summary>
        /// Computed the same way from the chunk counters. For example, chunk 3 of 8 gives 37.5,
        /// which is truncated to 37 by the int cast.
        /// </summary>
        private int _dumpCaptureChunkPercentage;

        private int _certificateUploadingCurrentFile;
        private int _certificateUploadingTotalFiles;
        private int _certificatesUploadingCurrentFilePercentage;
        private int _certificateUploadingCurrentChunk;
        private int _certificateUploadingTotalChunks;
        /// <summary>
        /// Like the dump counters, these are filled by separate file and chunk events. They are
        /// zeroed only by Reset, not when a new file starts.
        /// </summary>
        private int _certificateUploadingCurrentChunkPercentage;
        /// <summary>
        /// Overwritten by each file-deletion event. Reset leaves it unchanged, so the last path
        /// stays set until the next deletion event.
        /// </summary>
        private string _currentlyDeletingFilePath;

        /// <summary>
        /// The collection must exist before the first Reset, because Reset calls Clear on it
        /// instead of creating a new collection.
        /// </summary>
        public NotificationModel()
        {
            MapItems = new ObservableCollection<MapPushpin>();
        }

        public bool Visible
        {
            get { return _visible;}
            set { SetProperty(ref _visible, value); }
        }

        public NotificationType NotificationType
        {
            get { return _notificationType; }
            set { SetProperty(ref _notificationType, value); }
        }

        public string SuccessMessage
        {
            get { return _successMessage; }
            set { SetProperty(ref _successMessage, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public string InfoMessage
        {
            get { return _infoMessage; }
            set { SetProperty(ref _infoMessage, value); }
        }

        public string CustomMessage
        {
            get { return _customMessage; }
            set { SetProperty(ref _customMessage, value); }
        }

        public string YesNoMessage
        {
            get { return _yesNoMessage; }
            set { SetProperty(ref _yesNoMessage, value); }
        }

        public string Keyword
        {
            get { return _keyword; }
            set { SetProperty(ref _keyword, value); }
        }

        public string Pin
        {
            get { return _pin; }
            set { SetProperty(ref _pin, value); }
        }

        public string UnlockCode
        {
            get { return _unlockCode; }
            set { SetProperty(ref _unlockCode, value); }
        }

        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        public Action<string> PositiveCallback
        {
            get { return _positiveCallback; }
            set { SetProperty(ref _positiveCallback, value); }
        }

        public Action NegativeCallback
        {
            get { return _negativeCallback; }
            set { SetProperty(ref _negativeCallback, value); }
        }

        public ObservableCollection<MapPushpin> MapItems
        {
            get
            {
                return _mapItems;
            }
            set { SetProperty(ref _mapItems, value); }
        }

        public AsyncCommand Command
        {
            get { return _command; }
            // The property name is passed explicitly here, unlike the other setters, which call
            // SetProperty without one.
            set { SetProperty(ref _command, value, "Command"); }
        }

        /// <summary>
        /// Current dump capture file index.
        /// </summary>
        public int DumpCaptureFileCurrent
        {
            get { return _dumpCaptureFileCurrent; }
            set { SetProperty(ref _dumpCaptureFileCurrent, value); }
        }

        /// <summary>
        /// Total dump capture file downloads.
        /// </summary>
        public int DumpCaptureFileTotal
        {
            get { return _dumpCaptureFileTotal; }
            set { SetProperty(ref _dumpCaptureFileTotal, value); }
        }

        /// <summary>
        /// Current dump capture file download percentage by (_dumpCaptureFileCurrent / _dumpCaptureFileTotal).
        /// </summary>
        public int DumpCaptureFilePercentage
        {
            get { return _dumpCaptureFilePercentage; }
            set { SetProperty(ref _dumpCaptureFilePercentage, value); }
        }

        /// <summary>
        /// Current dump capture chunk index.
        /// </summary>
        public int DumpCaptureChunkCurrent
        {
            get { return _dumpCaptureChunkCurrent; }
            set { SetProperty(ref _dumpCaptureChunkCurrent, value); }
        
        }

        /// <summary>
        /// Total dump capture file chunks.
        /// </summary>
        public int DumpCaptureChunkTotal
        {
            get { return _dumpCaptureChunkTotal; }
            set { SetProperty(ref _dumpCaptureChunkTotal, value); }
        }

        /// <summary>
        /// Current dump capture file chunk downloading by (_dumpCaptureChunkCurrent / _dumpCaptureChunkTotal).
        /// </summary>
        public int DumpCaptureChunkPercentage
        {
            get { return _dumpCaptureChunkPercentage; }
            set { SetProperty(ref _dumpCaptureChunkPercentage, value); }
        }

        public int CertificateUploadingCurrentFile
        {
            get { return _certificateUploadingCurrentFile; }
            set { SetProperty(ref _certificateUploadingCurrentFile, value); }
        }

        public int CertificateUploadingTotalFiles
        {
            get { return _certificateUploadingTotalFiles; }
            set { SetProperty(ref _certificateUploadingTotalFiles, value); }
        }

        public int CertificateUploadingCurrentFilePercentage
        {
            get { return _certificatesUploadingCurrentFilePercentage; }
            set { SetProperty(ref _certificatesUploadingCurrentFilePercentage, value); }
        }

        public int CertificateUploadingCurrentChunk
        {
            get { return _certificateUploadingCurrentChunk; }
            set { SetProperty(ref _certificateUploadingCurrentChunk, value); }
        }

        public int CertificateUploadingTotalChunks
        {
            get { return _certificateUploadingTotalChunks; }
            set { SetProperty(ref _certificateUploadingTotalChunks, value); }
        }

        public int CertificateUploadingCurrentChunkPercentage
        {
            get { return _certificateUploadingCurrentChunkPercentage; }
            set { SetProperty(ref _certificateUploadingCurrentChunkPercentage, value); }
        }

        public string CurrentlyDeletingFilePath
        {
            get { return _currentlyDeletingFilePath; }
            set
            {
                SetProperty(ref _currentlyDeletingFilePath, value);
            }
        }

        /// <summary>
        /// Empties the model before each new notification and whenever the view model is
        /// re-initialised. It leaves Visible, NotificationType, CustomMessage, Pin, UnlockCode and
        /// CurrentlyDeletingFilePath unchanged, so those keep their previous values unless the
        /// caller sets them again.
        /// </summary>
        public void Reset()
        {
            SuccessMessage = string.Empty;
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;
            // Dropping the callbacks and, below, the command means the buttons of the next
            // notification cannot reach the actions of the previous one.
            PositiveCallback = null;
            NegativeCallback = null;
            Keyword = string.Empty;
            YesNoMessage = string.Empty;
            Header = string.Empty;
            Command = null;
            DumpCaptureChunkCurrent = 0;
            DumpCaptureChunkTotal = 0;
            DumpCaptureFileCurrent = 0;
            DumpCaptureFileTotal = 0;
            DumpCaptureChunkPercentage = 0;
            DumpCaptureFilePercentage = 0;
            CertificateUploadingCurrentChunk = 0;
            CertificateUploadingTotalChunks = 0;
            CertificateUploadingCurrentFile = 0;
            CertificateUploadingTotalFiles = 0;
            CertificateUploadingCurrentChunkPercentage = 0;
            CertificateUploadingCurrentFilePercentage = 0;
            // Clearing in place keeps the same collection instance, so after a Coordinates
            // notification it holds only the single pushpin added after this call.
            MapItems.Clear();
        }
    }
}

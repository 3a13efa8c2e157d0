/*
 * Tracks the progress of a record read through a single entry point, UpdateStatus, which receives
 * each state change with a number and an error text. The read-only properties it sets raise change
 * notifications through SetProperty. A read starts with Initializing, which clears every counter,
 * and ends with TransmittionEnd or Error, which clear IsReading.
 */
using System.Reflection;
using Jalterex.WPF.Base;
using log4net;
using UI.Core.Communication.Events;

namespace FMB.Configurator.ReadRecords
{
    /// <summary>
    /// The page shown while the device's records are read to a file: the progress CommandExecutor raises
    /// (OnReadRecords), passed on by ViewModelLocator.
    /// </summary>
    public class ReadRecordsViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ReadRecordsState _state;
        private bool _isReading;
        private int _totalRecords;
        private int _corruptedRecords;
        private int _validRecords;
        private int _bytesRead;
        private string _error;

        public ReadRecordsState State
        {
            get { return _state; }
            private set { SetProperty(ref _state, value); }
        }

        public bool IsReading
        {
            get { return _isReading; }
            private set { SetProperty(ref _isReading, value); }
        }

        /// <summary>
        /// Records the device holds, as it counted them when the reading started.
        /// </summary>
        public int TotalRecords
        {
            get { return _totalRecords; }
            private set { SetProperty(ref _totalRecords, value); }
        }

        public int CorruptedRecords
        {
            get { return _corruptedRecords; }
            private set { SetProperty(ref _corruptedRecords, value); }
        }

        public int ValidRecords
        {
            get { return _validRecords; }
            private set { SetProperty(ref _validRecords, value); }
        }

        /// <summary>
        /// Record bytes written to the file so far.
        /// </summary>
        public int BytesRead
        {
            get { return _bytesRead; }
            private set { SetProperty(ref _bytesRead, value); }
        }

        public string Error
        {
            get { return _error; }
            private set { SetProperty(ref _error, value); }
        }

        /// <summary>
        /// The meaning of value depends on state: Initializing, TransmittionEnd and Error ignore
        /// it, and for Error only the error text is used.
        /// </summary>
        public void UpdateStatus(ReadRecordsState state, int value, string error)
        {
            Log.DebugFormat("Read records: {0} {1} {2}", state, value, error);
            // State is set before the switch, so any state the switch does not handle still
            // updates State and changes nothing else.
            State = state;
            switch (state)
            {
                case ReadRecordsState.Initializing:
                    IsReading = true;
                    TotalRecords = 0;
                    CorruptedRecords = 0;
                    ValidRecords = 0;
                    BytesRead = 0;
                    Error = null;
                    break;
                case ReadRecordsState.TotalRecordsCount:
                    TotalRecords = value;
                    break;
                case ReadRecordsState.CorruptedRecordsCount:
                    // Corrupted counts add up across reports, while the valid count is replaced:
                    // reports of 2 and 3 corrupted give 5, and reports of 10 and 12 valid give 12.
                    CorruptedRecords += value;
                    break;
                case ReadRecordsState.ValidRecordsCount:
                    ValidRecords = value;
                    break;
                case ReadRecordsState.Transmiting:
                    // Each transmitted chunk adds its size: chunks of 512 and 256 bytes give
                    // BytesRead 768.
                    BytesRead += value;
                    break;
                case ReadRecordsState.TransmittionEnd:
                    IsReading = false;
                    break;
                case ReadRecordsState.Error:
                    // An error keeps the counters as they were, so the counts reached before the
                    // failure stay readable.
                    IsReading = false;
                    Error = error;
                    break;
            }
        }
    }
}
